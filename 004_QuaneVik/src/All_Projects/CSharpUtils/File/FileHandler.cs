/*
 * Static helpers to write, append, copy and delete files, trim a folder to its newest files, and
 * hold a per-user downloads path. Every method catches its own exceptions and logs them as fatal.
 * Failure is reported by returning false, or by silently doing nothing in the void methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CSharpUtils.Logger;
namespace CSharpUtils.FileUtils {
  public static class FileHandler {
    /// <summary>
    /// Resolves to UserProfile\Downloads\EvdezaAssist once, on first use of the class; the folder
    /// is not created here.
    /// </summary>
    public static string DownloadsDirectoryPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "EvdezaAssist");
    public static bool WriteToFile(List<byte> byteList, string filePath) {
      try {
        // FileMode.Create truncates an existing file or creates a new one; the parent directory
        // must already exist.
        using (FileStream FileToBeWritten = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
          FileToBeWritten.Write(byteList.ToArray(), 0, byteList.Count);
          FileToBeWritten.Close();
          return true;
        }
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
        return false;
      }
    }

    public static bool AppendToFile(List<byte> byteList, string filePath) {
      try {
        // FileMode.Append creates a missing file and writes after any existing content.
        using (FileStream FileToBeWritten = new FileStream(filePath, FileMode.Append, FileAccess.Write)) {
          FileToBeWritten.Write(byteList.ToArray(), 0, byteList.Count);
          FileToBeWritten.Close();
          return true;
        }
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
        return false;
      }
    }
    /// <summary>
    /// Keeps the NumberOfFilesToKeep newest files matching the wildcard pattern and deletes the
    /// rest. For example, 5 matches with 3 kept deletes the 2 oldest. A missing directory does
    /// nothing.
    /// </summary>
    public static void DeleteOlderFiles(string DirectoryPath, int NumberOfFilesToKeep, string FileNamePattern) {
      try {
        if (Directory.Exists(DirectoryPath)) {
          DirectoryInfo LogDirInfo = new DirectoryInfo(DirectoryPath);
          List<FileInfo> FileInfoTobeDeleted = LogDirInfo.GetFiles(FileNamePattern).OrderByDescending(f => f.CreationTime).ToList();
          if (FileInfoTobeDeleted.Count > NumberOfFilesToKeep) {
            // The catch sits outside the loop, so the first failed delete stops the remaining
            // deletions.
            foreach (FileInfo file in FileInfoTobeDeleted.Skip(NumberOfFilesToKeep))
              file.Delete();
          }
        }
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }

    public static bool IfFileExists(string filePath) {
      try {
        // File.Exists returns false rather than throwing for null, invalid or inaccessible paths.
        return File.Exists(filePath);
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
        return false;
      }
    }

    public static bool DeleteFile(string filePath) {
      try {
        if (File.Exists(filePath)) {
          File.Delete(filePath);
          return true;
        }
        // An absent file also returns true, so true means the file no longer exists; false comes
        // only from an exception.
        return true;
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
        return false;
      }
    }

    public static bool DeleteDirectory(string DirectoryPath) {
      try {
        if (Directory.Exists(DirectoryPath)) {
          // Recursive delete removes all contents along with the directory.
          Directory.Delete(DirectoryPath, true);
          return true;
        }
        return true;
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
        return false;
      }
    }

    public static void CopyFile(string FileSource, string FileDestination) {
      try {
        // Overwrites an existing destination; because errors are only logged, the caller cannot
        // detect a failed copy.
        File.Copy(FileSource, FileDestination, true);
      }
      catch (Exception e) {
        Logger.Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
      }
    }
  }
}
