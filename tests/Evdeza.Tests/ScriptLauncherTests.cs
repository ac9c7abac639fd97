using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Xunit;

namespace Evdeza.Tests
{
    public class ScriptLauncherTests
    {
        [Fact]
        public void WithoutASignedParentNoScriptIsLaunchedAndTheRefusalIsLogged()
        {
            string home = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            string marker = Path.Combine(home, "ran");
            string script = Path.Combine(home, "script.sh");
            Directory.CreateDirectory(home);
            File.WriteAllText(script, "touch '" + marker + "'\n");

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScriptLauncher.exe") + "\" \"" + script + "\"")
            {
                UseShellExecute = false,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_DATA_HOME"] = home;
            using (Process launcher = Process.Start(start))
            {
                Assert.True(launcher.WaitForExit(60000));
                Assert.Equal(0, launcher.ExitCode);
            }

            // ScriptLauncherLogger's folder: CommonApplicationData for an administrator, else LocalApplicationData.
            bool admin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            string logRoot = admin ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : home;
            string log = File.ReadAllText(logRoot + @"\ZohoMeeting\log\ScriptLauncher.log");
            string thisRun = log.Substring(log.LastIndexOf("Logging started"));
            Assert.Contains("GetValidParentProcessCall", thisRun);
            Assert.Contains("Fatal Error", thisRun);
            Assert.DoesNotContain("Git Bash", thisRun);
            Assert.False(File.Exists(marker));
            Directory.Delete(home, true);
        }
    }
}
