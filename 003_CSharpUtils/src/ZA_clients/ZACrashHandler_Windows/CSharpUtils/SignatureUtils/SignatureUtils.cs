/*
 * Decides whether a file was signed by the same signer as the running executable. The signer
 * certificate is read from each file with X509Certificate2; a match is an equal serial number or,
 * failing that, an equal simple subject name ignoring case. A missing file or a certificate that
 * cannot be read from either file gives false.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace CSharpUtils.SignatureUtils
{
    public static class SignatureUtils
    {
        public static bool IsSignatureMatch(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                return false;
            }
            X509Certificate2 FileCertificateInfo = GetCertificate(FilePath);
            X509Certificate2 CurrentProcessCertificate = GetCurrentProcessCertificate();
            if (CurrentProcessCertificate == null || FileCertificateInfo == null)
            {
                return false;
            }
            if (CurrentProcessCertificate.SerialNumber == FileCertificateInfo.SerialNumber)
            {
                return true;
            }
            // Reached only when serial numbers differ, for example a file signed with a renewed
            // certificate of the same subject.
            string ProcessSubject = CurrentProcessCertificate.GetNameInfo(X509NameType.SimpleName, false);
            string FileSubject = FileCertificateInfo.GetNameInfo(X509NameType.SimpleName, false);
            return ProcessSubject.Equals(FileSubject, System.StringComparison.OrdinalIgnoreCase);
        }

        private static X509Certificate2 GetCurrentProcessCertificate()
        {
            // MainModule.FileName is the path of the executable that started this process.
            return GetCertificate(Process.GetCurrentProcess().MainModule.FileName);
        }

        private static X509Certificate2 GetCertificate(string FilePath)
        {
            try
            {
                // The constructor throws for files with no readable certificate; that failure is
                // turned into null, which IsSignatureMatch treats as no match.
                return new X509Certificate2(FilePath);
            }
            catch
            {
                return null;
            }
        }
    }
}
