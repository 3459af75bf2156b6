using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace SharedData
{
    // Checks that a file carries an Authenticode signature whose certificate chain is trusted.
    public static class AuthenticodeValidator
    {
        public static bool IsTrustedSignature(string filePath, out string subjectName, bool checkRevocation)
        {
            subjectName = "";
            try
            {
                var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                subjectName = cert.Subject;
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = checkRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
                    return chain.Build(cert);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        // A certificate is allowed when it is the one this suite's own files are signed with.
        public static bool IsAllowedCert(string certHashString)
        {
            try
            {
                var ownCert = API.GetCert(Assembly.GetExecutingAssembly());
                return ownCert != null && !string.IsNullOrEmpty(certHashString)
                    && ownCert.GetCertHashString().Equals(certHashString, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
