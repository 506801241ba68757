// Stands in for the maker's Pds.Crypto library (WS-Security of SOAP requests and the SHA512HASH
// profile), which no registry serves. Written from its caller in calraTia (QueryCreator.cs); the XML
// signatures are handed on to SignedXml (System.Security).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Pds.Crypto.SoapSec
{
    /// <summary>
    /// WS-Security: do SOAP Header (chybí-li, vytvoří se) přidá wsse:Security s certifikátem jako
    /// BinarySecurityToken a XML podpisem (exc-c14n, RSA-SHA256 nebo RSA-SHA512) nad Body a dalšími hlavičkami.
    /// </summary>
    public class SoapSec
    {
        protected const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        protected const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        protected const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string X509TokenType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string Base64Encoding = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        private const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string RsaSha512 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";

        /// <summary>SHA512 podepisuje RSA-SHA512 s otisky SHA-512, jinak RSA-SHA256 s otisky SHA-256.</summary>
        public SigHashAlgorithm HashAlgorithm { get; set; } = SigHashAlgorithm.SHA256;

        public virtual void PerformSoapSecurity(XmlDocument envelope, X509Certificate2 cert)
        {
            XmlElement root = envelope.DocumentElement;
            XmlElement body = SoapChild(root, "Body");
            if (body == null) throw new XmlException("Dokument není obálka SOAP s elementem Body.");
            XmlElement header = SoapChild(root, "Header");
            if (header == null)
            {
                header = envelope.CreateElement(root.Prefix, "Header", SoapNs);
                root.InsertBefore(header, body);
            }

            List<string> ids = new List<string> { SetWsuId(body, "Body") };
            foreach (XmlElement signedHeader in AddHeaders(envelope, header))
            {
                ids.Add(SetWsuId(signedHeader, signedHeader.LocalName));
            }

            XmlElement security = envelope.CreateElement("wsse", "Security", WsseNs);
            XmlAttribute mustUnderstand = envelope.CreateAttribute(root.Prefix, "mustUnderstand", SoapNs);
            mustUnderstand.Value = "1";
            security.Attributes.Append(mustUnderstand);
            header.PrependChild(security);
            XmlElement token = envelope.CreateElement("wsse", "BinarySecurityToken", WsseNs);
            token.SetAttribute("EncodingType", Base64Encoding);
            token.SetAttribute("ValueType", X509TokenType);
            string tokenId = SetWsuId(token, "X509");
            token.InnerText = Convert.ToBase64String(cert.RawData);
            security.AppendChild(token);

            // Znovu načíst, aby deklarace jmenných prostorů přidaných uzlů byly v dokumentu skutečně
            // a kanonizace při podpisu odpovídala tomu, co přečte příjemce.
            envelope.LoadXml(envelope.OuterXml);

            WsuSignedXml signedXml = new WsuSignedXml(envelope);
            signedXml.SigningKey = cert.GetRSAPrivateKey();
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            bool sha512 = HashAlgorithm == SigHashAlgorithm.SHA512;
            signedXml.SignedInfo.SignatureMethod = sha512 ? RsaSha512 : RsaSha256;
            foreach (string id in ids)
            {
                Reference reference = new Reference("#" + id);
                reference.DigestMethod = sha512 ? SignedXml.XmlDsigSHA512Url : SignedXml.XmlDsigSHA256Url;
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(reference);
            }
            XmlElement tokenReference = envelope.CreateElement("wsse", "SecurityTokenReference", WsseNs);
            XmlElement tokenLink = envelope.CreateElement("wsse", "Reference", WsseNs);
            tokenLink.SetAttribute("URI", "#" + tokenId);
            tokenLink.SetAttribute("ValueType", X509TokenType);
            tokenReference.AppendChild(tokenLink);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
            signedXml.ComputeSignature();

            security = (XmlElement)envelope.GetElementsByTagName("Security", WsseNs)[0];
            security.AppendChild(envelope.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>Přidá do Header další hlavičky, které se podepíší s Body.</summary>
        protected virtual IEnumerable<XmlElement> AddHeaders(XmlDocument envelope, XmlElement header)
        {
            return new XmlElement[0];
        }

        private static XmlElement SoapChild(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == localName && node.NamespaceURI == SoapNs) return (XmlElement)node;
            }
            return null;
        }

        private static string SetWsuId(XmlElement element, string prefix)
        {
            string id = prefix + "-" + Guid.NewGuid().ToString("N");
            XmlAttribute attribute = element.OwnerDocument.CreateAttribute("wsu", "Id", WsuNs);
            attribute.Value = id;
            element.Attributes.Append(attribute);
            return id;
        }

        /// <summary>SignedXml sám hledá jen atributy Id/ID/id bez jmenného prostoru; tady i wsu:Id.</summary>
        private class WsuSignedXml : SignedXml
        {
            public WsuSignedXml(XmlDocument document) : base(document) { }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return base.GetIdElement(document, idValue) ?? (XmlElement)document.SelectSingleNode(
                    "//*[@*[local-name()='Id' and namespace-uri()='" + WsuNs + "']='" + idValue + "']");
            }
        }
    }

    /// <summary>SoapSec s hlavičkami WS-Addressing wsa:Action a wsa:To, podepsanými spolu s Body.</summary>
    public class VokoSoapSec : SoapSec
    {
        private const string WsaNs = "http://www.w3.org/2005/08/addressing";

        public string Action { get; set; }
        public string To { get; set; }

        protected override IEnumerable<XmlElement> AddHeaders(XmlDocument envelope, XmlElement header)
        {
            XmlElement action = envelope.CreateElement("wsa", "Action", WsaNs);
            action.InnerText = Action;
            header.AppendChild(action);
            XmlElement to = envelope.CreateElement("wsa", "To", WsaNs);
            to.InnerText = To;
            header.AppendChild(to);
            return new[] { action, to };
        }
    }

    /// <summary>
    /// Profil SHA512HASH: klíčem je passwordHash, není-li zadán, pak SHA-512 hesla (UTF-8) v Base64.
    /// Do dokumentu přidá obálkový XML podpis HMAC-SHA512 (exc-c14n, SHA-512) nad celým dokumentem;
    /// ds:Signature jde jako poslední potomek kořenového elementu (v obálce SOAP tedy za Body, kam
    /// SOAP 1.1 dovoluje elementy z jiných jmenných prostorů). Příjemce, který zná heslo, ho ověří
    /// přes SignedXml.CheckSignature(new HMACSHA512(klíč v UTF-8)).
    /// </summary>
    public static class Sha512HashSec
    {
        private const string Sha512Digest = "http://www.w3.org/2001/04/xmlenc#sha512";

        public static void GenHash(XmlDocument doc, string passwordHash, string password)
        {
            string key = passwordHash;
            if (string.IsNullOrEmpty(key))
            {
                using (SHA512 sha = SHA512.Create())
                {
                    key = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
                }
            }

            SignedXml signedXml = new SignedXml(doc);
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            Reference reference = new Reference("");
            reference.DigestMethod = Sha512Digest;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);
            using (HMACSHA512 hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key)))
            {
                signedXml.ComputeSignature(hmac);
            }
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        }
    }
}
