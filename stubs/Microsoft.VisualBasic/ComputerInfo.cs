// Stand-in for Microsoft.VisualBasic.Devices.ComputerInfo (Debian's Mono has no Microsoft.VisualBasic.dll).
// Only OSFullName, the one member PelveTix's logger reads; it answers from the running system.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.VisualBasic.Devices
{
    public class ComputerInfo
    {
        public string OSFullName
        {
            get
            {
                const string OsRelease = "/etc/os-release";
                string prettyName = File.Exists(OsRelease)
                    ? File.ReadAllLines(OsRelease).FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))
                    : null;
                return prettyName != null ? prettyName.Substring("PRETTY_NAME=".Length).Trim('"') : RuntimeInformation.OSDescription;
            }
        }
    }
}
