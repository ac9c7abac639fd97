/*
 * Runs a script file named on the command line, but only when this program was started by a parent
 * process whose executable carries a certificate with the same serial number and issuer as its
 * own. Main first creates the shared static logger, because every other method writes through it.
 * It then finds the parent process ID with a WMI query and compares the two executables'
 * certificates. On a match it hands the first argument to LaunchCommandLineApp, which starts a
 * hidden cmd.exe, types a command chosen by the file extension into its standard input, and logs
 * the output, error text and exit code. Failures are logged rather than rethrown.
 */
using System;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.IO;
using ScriptLauncherHelper;
using System.Diagnostics;

namespace ScriptLauncher
{
    class Program
    {
        /// <summary>
        /// Shared by every method here; it stays null until Main assigns it, so nothing else may
        /// run before that assignment.
        /// </summary>
        public static ScriptLauncherLogger log;
        /// <summary>
        /// Builds a certificate object from each executable path. It returns true only when both
        /// pass Verify(), their serial numbers are equal ignoring case (so "0a1b" matches "0A1B"),
        /// and their issuer strings match exactly under ordinal comparison. Any exception is logged
        /// and gives false.
        /// </summary>
        private static bool isSignatureMatched(string parentProcessPath, string currentProcessPath)
        {
            bool cNtMatched = false;
            try
            {
                X509Certificate2 parentCertificate = new X509Certificate2(parentProcessPath);
                X509Certificate2 currentCertificate = new X509Certificate2(currentProcessPath);
                if (parentCertificate.Verify() && currentCertificate.Verify())
                {
                    string parentSerialNo = parentCertificate.SerialNumber;
                    string parentIssuer = parentCertificate.SubjectName.Name;
                    string currentSerialNo = currentCertificate.SerialNumber;
                    string currentIssuer = currentCertificate.SubjectName.Name;

                    if (parentSerialNo.Equals(currentSerialNo, StringComparison.OrdinalIgnoreCase)
                        && parentCertificate.Issuer.Equals(currentCertificate.Issuer, StringComparison.Ordinal))
                    {
                        log.Info(string.Format("valid exe."));
                        cNtMatched = true;
                    }
                    else
                    {
                        log.Info(string.Format("Parent is verified. But digital signature is not valid."));
                    }
                }
                else
                {
                    log.Info(string.Format("The digital signature is not valid."));
                }
            }
            catch (FileNotFoundException)
            {
                log.Info("File not found: " + parentProcessPath);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Fatal Error: {0}", ex.Message));
            }
            return cNtMatched;
        }

        /// <summary>
        /// Resolves both executables' full paths through their main modules and delegates the
        /// comparison. If the parent has exited, its ID cannot be found, or its module cannot be
        /// read, the exception is caught, logged and turned into false.
        /// </summary>
        private static bool GetValidParentProcessCall()
        {
            try
            {
                string parentProcessPath = Process.GetProcessById(GetParentProcessId()).MainModule.FileName;
                string currentProcessPath = Process.GetCurrentProcess().MainModule.FileName;
                if (isSignatureMatched(parentProcessPath, currentProcessPath)) return true;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Fatal Error: {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Asks WMI's Win32_Process class for the row of this process and returns the
        /// ParentProcessId of the first row found. If no row comes back, the ApplicationException
        /// below reaches GetValidParentProcessCall's catch.
        /// </summary>
        private static int GetParentProcessId()
        {
            int currentProcessId = Process.GetCurrentProcess().Id;
            using (var searcher = new ManagementObjectSearcher(
                string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", currentProcessId)))
            {
                using (var collection = searcher.Get())
                {
                    foreach (ManagementObject obj in collection)
                    {
                        return Convert.ToInt32(obj["ParentProcessId"]);
                    }
                }
            }
            throw new ApplicationException("Unable to retrieve parent process ID.");
        }

        /// <summary>
        /// Decides which folder the logger uses: true only when the current token is in the
        /// built-in Administrators role.
        /// </summary>
        static bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Returns the first path in this fixed order that exists on disk, or an empty string,
        /// which the ".sh" branch treats as not installed.
        /// </summary>
        static string FindGitExecutablePath()
        {
            // Common Git installation paths
            string[] possibleInstallPaths = new string[]
            {
                @"C:\Program Files\Git\bin\bash.exe",
                @"C:\Program Files\Git\usr\bin\bash.exe",
                @"C:\Program Files (x86)\Git\bin\bash.exe",
                @"C:\Program Files (x86)\Git\usr\bin\bash.exe"
            };

            // Check each possible path
            foreach (var path in possibleInstallPaths)
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// cmd.exe runs hidden with all three streams redirected, so the script command is typed
        /// into its stdin and its output is read back here rather than shown.
        /// </summary>
        static void LaunchCommandLineApp(string filePath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            Process process = new Process { StartInfo = startInfo };

            try
            {
                // Reject paths that could break out of the quoted command line
                if (filePath.IndexOfAny(new[] { '"', '%', '\r', '\n' }) >= 0)
                {
                    log.Info("Invalid file path");
                    return;
                }

                // Start the process
                process.Start();

                // EndsWith is case-sensitive here, so "run.PS1" falls through to the "Invalid
                // Format" branch.
                if (filePath.EndsWith(".ps1"))
                {
                    // Send PowerShell command
                    using (var sw = process.StandardInput)
                    {
                        if (sw.BaseStream.CanWrite)
                        {
                            // The path is wrapped in quotes, which is why quotes, percent signs
                            // and line breaks are rejected before cmd.exe starts.
                            sw.WriteLine("powershell -ExecutionPolicy Bypass -File \"" + filePath + "\"");
                            sw.WriteLine("exit");
                        }
                    }
                }
                else if (filePath.EndsWith(".bat"))
                {
                    // Send Batch command
                    using (var sw = process.StandardInput)
                    {
                        if (sw.BaseStream.CanWrite)
                        {
                            sw.WriteLine("\"" + filePath + "\"");
                            sw.WriteLine("exit");
                        }
                    }
                }
                else if (filePath.EndsWith(".vbs"))
                {
                    // Send Visual Basic Script command
                    using (var sw = process.StandardInput)
                    {
                        if (sw.BaseStream.CanWrite)
                        {
                            sw.WriteLine("cscript \"" + filePath + "\"");
                            sw.WriteLine("exit");
                        }
                    }
                }
                else if (filePath.EndsWith(".sh"))
                {
                    // Locate Git Bash executable
                    string gitBashPath = FindGitExecutablePath();
                    if (string.IsNullOrEmpty(gitBashPath))
                    {
                        log.Info("Git Bash not found. Please check if it's installed.");
                        return;
                    }

                    // Send Shell Script command via Git Bash
                    using (var sw = process.StandardInput)
                    {
                        if (sw.BaseStream.CanWrite)
                        {
                            sw.WriteLine("\"" + gitBashPath + "\" \"" + filePath + "\"");
                            sw.WriteLine("exit");
                        }
                    }
                }
                else
                {
                    // Unsupported file format
                    log.Info("Invalid Format");
                    return;
                }

                // Read output and error streams
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(output))
                {
                    log.Info(string.Format("Standard Output: {0}", output));
                }

                // Result blocks until cmd closes its error stream.
                string error = errorTask.Result;
                if (!string.IsNullOrEmpty(error))
                {
                    log.Info(string.Format("Standard Error: {0}", error));
                }

                // Wait for the command to complete
                process.WaitForExit();

                // Check the exit code of the process
                if (process.ExitCode == 0)
                {
                    log.Info("Script executed successfully.");
                }
                else
                {
                    log.Info(string.Format("Script execuation failed with exit code {0}.", process.ExitCode));
                }
                // Close the process
                process.Close();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Fatal Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Environment.GetCommandLineArgs puts the program path at index 0, so arguments[1] is the
        /// first user argument. Any further arguments are ignored, and with no argument nothing is
        /// launched.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                log = new ScriptLauncherLogger(true, IsAdmin());
                if (GetValidParentProcessCall())
                {
                    string[] arguments = Environment.GetCommandLineArgs();
                    if (arguments.Length > 1)
                    {
                        LaunchCommandLineApp(arguments[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Fatal Error: {0}", ex.Message));
            }
        }
    }
}
