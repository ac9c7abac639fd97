/*
 * Process abstraction with two Start overloads, one taking full start info and one taking a file
 * name and arguments, plus the current process ID.
 */
namespace QuaneVik.Services
{
    using System.Diagnostics;

    public interface IProcessService
    {
        Process Start(ProcessStartInfo psi);

        Process Start(string fileName, string arguments);

        int GetCurrentProcessID();
    }
}
