using System;
using System.Collections.Generic;
using System.Net;

namespace calraTia
{	
    /// <summary>
    /// Statická třída pro globální stav pro program.
    /// </summary>
    public static class SharedComState
    {	
        static SharedComState()
        {
            _CredentialCache = new CredentialCache();
            ProxyBypass = false;
        }

        /// <summary>
        /// One process-wide cache shared by every Sender. Entries are keyed by URI and the scheme
        /// "NTLM".
        /// </summary>
        internal static CredentialCache _CredentialCache;

        /// <summary>
        /// Příznak, zdali se při přístupu na server ignoruje proxy server i když je nastaven v Internet Exploreru. Komunikace tak jde přímo (tzn. bez proxy).
        /// </summary>
        public static Boolean ProxyBypass { get; set; }


        /// <summary>
        /// Vrátí uloženého uživatele pro danou URI.
        /// </summary>
        /// <param name="Login">Vrátí login uživatele.</param>
        /// <param name="Password">Vrátí heslo uživatele.</param>
        /// <param name="Cert">Vrátí certifikát uživatele.</param>
        /// <param name="url">Adresa serveru.</param>
        /// <returns>True, pokud se podařil získat informace o uživateli. Jinak false.</returns>
        internal static Boolean GetCredential(ref String Login, ref String Password, ref String Cert, Uri url)
        {
            try
            {
                // A URI with no stored entry returns null, and reading UserName then throws, so
                // the method returns false.
                NetworkCredential network = SharedComState._CredentialCache.GetCredential(url, "NTLM");

                Login = network.UserName;
                Password = network.Password;
                // The certificate id is stored in the credential's Domain field.
                Cert = network.Domain;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Vrátí uloženého uživatele pro danou URI.
        /// </summary>
        /// <param name="url">Adresa serveru.</param>
        /// <returns>True, pokud se podařil získat informace o uživateli. Jinak false.</returns>
        public static Boolean GetCredential(ref String Login, ref String Password, Uri url)
        {
            String Cert = null;
            return GetCredential(ref Login, ref Password, ref Cert, url);
        }


        /// <summary>
        /// Uloží uživatele pro danou URI.
        /// </summary>
        /// <param name="Login">Login uživatele.</param>
        /// <param name="Password">Heslo uživatele.</param>
        /// <param name="Cert">Certifikát uživatele.</param>
        /// <param name="url">Adresa serveru.</param>
        /// <returns>True, pokud nenastala chyba. Jinak false.</returns>
        internal static bool SetCredential(String Login, String Password, String Cert, Uri url)
        {
            try
            {
                try
                {
                    // Remove first, because Add throws on a duplicate URI and scheme. This keeps
                    // the newest value.
                    _CredentialCache.Remove(url, "NTLM");
                }
                catch { }
                
                _CredentialCache.Add(url, "NTLM", new NetworkCredential(Login, Password, Cert));
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Uloží uživatele pro danou URI.
        /// </summary>
        /// <param name="Login">Login uživatele.</param>
        /// <param name="Password">Heslo uživatele.</param>
        /// <param name="url">Adresa serveru.</param>
        /// <returns>True, pokud nenastala chyba. Jinak false.</returns>
        public static Boolean SetCredential(String Login, String Password, Uri url)
        {
            return SharedComState.SetCredential(Login, Password, null, url);
        }
    }
}
