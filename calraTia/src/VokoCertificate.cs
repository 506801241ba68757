using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using calraTia.Resources;

namespace calraTia
{
    internal class VokoCertificate
    {
        /// <summary>
        /// Provede nalezení certifikátu v úložišti pomocí hashe.
        /// </summary>
        /// <param name="certHashStr">Hash certifikátu.</param>
        /// <param name="guiError">Zda může zobrazovat hlášky přímo v GUI.</param>
        /// <returns>Certifikát X509Certificate2 nalezený v úložišti Windows.</returns>
        /// <exception cref="ResponseException"><c>X100007_2</c>Certifikát není platný.<br /><c>X10000076</c>Certifikát nepodporuje podpis, vyberte jiný certifikát.<br /><c>X100007D</c>Nastala chyba pri hledani certifikátu v ulozisti - certifikát nenalezen.<br /><c>X100007F</c>Nastala chyba pri hledani certifikátu v úložišti.</exception>
        public static X509Certificate2 GetCertByHash(string certHashStr, bool guiError)
        {
            X509Certificate2 foundCert = null;

            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                // Only certificates valid at the current time are searched, so the validity check
                // below finds certificates that expire during the search.
                X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                foreach (X509Certificate2 cert in collection)
                {
                    string certHash = cert.GetCertHashString();

                    if (certHash == certHashStr)
                    {
                        foundCert = cert;
                        if (cert.NotAfter <= DateTime.Now || cert.NotBefore > DateTime.Now)
                        {
                            _CertError("X100007_2", "Certifikát není platný - platnost buďto nenastala nebo skončila, vyberte jiný certifikát.", guiError);
                        }
                    }
                }

                if (foundCert == null)
                {
                    _CertError("X100007D", "Nastala chyba pri hledáni certifikátu v ulozisti - certifikát nenalezen, vyberte jiný certifikát.", guiError);
                }

                // When nothing is found, _CertError has already thrown, so foundCert is not null
                // here.
                store.Close();

                if (!foundCert.HasPrivateKey)
                {
                    _CertError("X10000076", "Certifikát nepodporuje podpis, vyberte jiný certifikát.", guiError);
                }
            }
            catch (ResponseException)
            {
                throw;
            }
            catch (Exception)
            {
                _CertError("X100007F", "Nastala chyba pri hledáni certifikátu v úložišti, vyberte jiný certifikát.", guiError);
            }
            return foundCert;
        }

        /// <summary>
        /// This method always throws. It throws ResponseException when the registry read failed,
        /// otherwise it throws RepeatResponseException after an optional message box.
        /// </summary>
        private static void _CertError(string errCode, string errText, bool guiError)
        {
            VokoCertificate.VokoRegistry.RememCertInfo = "false";
            if (!VokoCertificate.VokoRegistry.Success)
            {
                throw new ResponseException(errCode);
            }
            if (guiError)
            {
                System.Windows.Forms.MessageBox.Show(errText, "Chyba", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            throw new RepeatResponseException();
        }

        /// <summary>
        /// Vrátí textový popis certifikátu - jméno/email/serial/vydavatel
        /// </summary>
        /// <param name="certHash">Hash certifikátu.</param>
        /// <param name="guiError">Zda může zobrazovat hlášky přímo v GUI.</param>
        /// <returns>Textový popis certifikátu - jméno/email/serial/vydavatel
        ///</returns>
        public static string GetCertInfo(string certHash, bool guiError)
        {
            return VokoCertificate.GetCertInfo(VokoCertificate.GetCertByHash(certHash, guiError));
        }

        /// <summary>
        /// Vrátí textový popis certifikátu - jméno/email/serial/vydavatel
        /// </summary>
        /// <param name="cert">Certifikát pro zobrazení.</param>
        /// <returns>Textový popis certifikátu - jméno/email/serial/vydavatel
        ///</returns>
        public static string GetCertInfo(X509Certificate2 cert)
        {
            string info = null;

            if (cert != null)
            {
                string subjectsSimpleName = cert.GetNameInfo(X509NameType.SimpleName, false);
                string subjectsEmailName = cert.GetNameInfo(X509NameType.EmailName, false);

                string issuerName = cert.IssuerName.Name;

                // The format is "name | email | issuer | serial", and an empty name or email is
                // left out together with its separator.
                info = (String.IsNullOrEmpty(subjectsSimpleName) ? "" : subjectsSimpleName + " | ") +
                    (String.IsNullOrEmpty(subjectsEmailName) ? "" : subjectsEmailName + " | ") +
                    issuerName + " | " + cert.SerialNumber;
            }

            return info;
        }

        public VokoCertificate()
        {
        }

        private static VokoRegistry VokoRegistry = new VokoRegistry();

    }
}
