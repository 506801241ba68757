// Stands in for the maker's Pds.Crypto library (WS-Security). SKELETON: to be filled.
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace Pds.Crypto.SoapSec
{
    public class SoapSec
    {
        public virtual void PerformSoapSecurity(XmlDocument envelope, X509Certificate2 cert) { throw new NotImplementedException(); }
    }

    public class VokoSoapSec : SoapSec
    {
        public string Action { get; set; }
        public string To { get; set; }
    }

    public static class Sha512HashSec
    {
        public static void GenHash(XmlDocument doc, string passwordHash, string password) { throw new NotImplementedException(); }
    }
}
