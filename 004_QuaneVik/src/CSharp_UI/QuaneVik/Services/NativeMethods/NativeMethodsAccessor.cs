/*
 * Reports whether any adapter from WMI's Win32_VideoController has a description containing "AMD"
 * or "RADEON", ignoring case; no adapters, no match or a logged query error all give false.
 */
using System;
using System.Management;
using CSharpUtils.Logger;

namespace QuaneVik.Services.NativeMethods {
    internal static class CodecChecker {
        public static bool IsAmdGpuUsed() {
            try {
                using(var Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController")) {
                    foreach(ManagementBaseObject Video in Searcher.Get()) {
                        // A missing Description becomes an empty string, which never matches.
                        string Name = Video["Description"]?.ToString().ToUpper() ?? string.Empty;
                        if(Name.Contains("AMD") || Name.Contains("RADEON")) {
                            return true;
                        }
                    }
                }
            } catch (Exception E) {
                Logger.Instance?.Fatal("Fatal Error: " + E.StackTrace + "\nErrorMessage: " + E.Message);
            }
            return false;
        }
    }
}
