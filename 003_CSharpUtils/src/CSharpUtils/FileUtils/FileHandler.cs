/*
 * Wraps common file and directory operations so that a failure is logged as fatal and turned into
 * a return value instead of an exception. Each method has its own try block. On any exception it
 * writes the stack trace and message through the logger singleton, and the null-conditional call
 * skips logging when no logger instance exists. The writers and deleters return true or false, but
 * DeleteOlderFiles and CopyFile return nothing, so their callers cannot tell whether the work was
 * done.
 */
using CSharpUtils.Logger;
using CSharpUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace CSharpUtils.FileUtils
{
    public static class FileHandler
    {
        /// <summary>
        /// Creates the file, or truncates an existing one, then writes every byte of the list in
        /// one call; the list is copied to an array because FileStream.Write takes a byte array.
        /// With a null list the stream is already open when the exception is thrown, so the file is
        /// left empty and false is returned.
        /// </summary>
        public static bool WriteToFile(List<byte> byteList, string filePath)
        {
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(byteList.ToArray(), 0, byteList.Count);
                    fileStream.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return false;
            }
        }

        /// <summary>
        /// Same as WriteToFile, except that FileMode.Append creates the file when it is absent and
        /// otherwise writes after its current end. FileMode.Append only allows write-only access,
        /// which is why FileAccess.Write is passed.
        /// </summary>
        public static bool AppendToFile(List<byte> byteList, string filePath)
        {
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    fileStream.Write(byteList.ToArray(), 0, byteList.Count);
                    fileStream.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return false;
            }
        }

        /// <summary>
        /// Keeps the NumberOfFilesToKeep newest files that match the pattern, judged by creation
        /// time, and deletes the rest. Example: five matches and a keep count of 2 are sorted
        /// newest first, Skip(2) yields the three oldest, and those are deleted. Skip treats a
        /// count of 0 or below as zero, so every match is deleted. A missing directory does
        /// nothing, and a failing delete ends the loop, so older files after it remain.
        /// </summary>
        public static void DeleteOlderFiles(string DirectoryPath, int NumberOfFilesToKeep, string FileNamePattern)
        {
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    List<FileInfo> files = new DirectoryInfo(DirectoryPath).GetFiles(FileNamePattern).OrderByDescending(f => f.CreationTime).ToList();
                    if (files.Count > NumberOfFilesToKeep)
                    {
                        foreach (FileInfo file in files.Skip(NumberOfFilesToKeep))
                        {
                            file.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        public static bool IfFileExists(string filePath)
        {
            try
            {
                // File.Exists returns false rather than throwing for null, empty or invalid paths
                // and for paths the caller cannot read.
                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return false;
            }
        }

        /// <summary>
        /// Returns true both when the file was deleted and when it never existed, so true means the
        /// file is gone afterward. False means the delete threw, for example because the file was
        /// in use or read-only.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return false;
            }
        }

        /// <summary>
        /// The true flag deletes all files and subdirectories too. As in DeleteFile, a directory
        /// that is already absent counts as success.
        /// </summary>
        public static bool DeleteDirectory(string DirectoryPath)
        {
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    Directory.Delete(DirectoryPath, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return false;
            }
        }

        /// <summary>
        /// A missing source file or destination folder is only logged, so the caller gets no sign
        /// that the copy did not happen.
        /// </summary>
        public static void CopyFile(string FileSource,string FileDestination)
        {
            try
            {
                File.Copy(FileSource, FileDestination,true); //Overwrite if file is present in destination
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {ex.StackTrace}\nErrorMessage: {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Evaluated once, when the class is first used: the user's profile folder, then Downloads,
        /// then a fixed application subfolder. The folder is not created here.
        /// </summary>
        public static string DownloadsDirectoryPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads","EvdezaAssist");
    }
}
