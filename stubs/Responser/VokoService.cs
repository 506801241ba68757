// Stand-in for a vOKO web service (responser.ashx): checks what a request carries (well-formed XML,
// SOAP 1.1 envelope, ds:Signature against the certificate in the request, signatures of a PDF in
// Documents:pdfInBase64) and answers a vOKO:Response, or a SOAP Fault with a vOKO:Error.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using iTextSharp.text.pdf;

namespace Responser
{
    internal static class VokoService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Voko = "http://www.pds.eu/vOKO/v0200";
        private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        public static string Respond(string body, string soapAction)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try { doc.LoadXml(body); }
            catch (XmlException e) { return Fault("SOAP:Client", "SRV0001", "Požadavek není správně utvořené XML: " + e.Message); }
            XmlElement root = doc.DocumentElement;
            if (root.LocalName == "Envelope" && root.NamespaceURI != Soap.NamespaceName)
                return Fault("SOAP:VersionMismatch", null, "Obálka není v jmenném prostoru SOAP 1.1: " + root.NamespaceURI);

            var content = new XElement(Voko + "ResponseContent");
            foreach (XmlElement sig in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList())
            {
                X509Certificate2 cert = SignerCertificate(doc, sig);
                var signed = new WsuSignedXml(doc);
                bool valid = false;
                try
                {
                    signed.LoadXml(sig);
                    valid = cert != null && signed.CheckSignature(cert, true);
                }
                catch (Exception e) { Console.Error.WriteLine("Podpis: " + e); }
                if (!valid) return Fault("SOAP:Client", "SRV0002", "Podpis požadavku není platný" + (cert == null ? ": chybí certifikát podepisujícího." : "."));
                content.Add(new XElement(Voko + "Signer", new XAttribute("subject", cert.Subject), new XAttribute("valid", "true")));
            }
            XmlNodeList pdfs = doc.GetElementsByTagName("pdfInBase64", "Documents");
            if (pdfs.Count > 0)
            {
                int count = 0, valid = 0;
                try
                {
                    foreach (XmlNode pdf in pdfs)
                    {
                        AcroFields fields = new PdfReader(Convert.FromBase64String(pdf.InnerText)).AcroFields;
                        foreach (string name in fields.GetSignatureNames())
                        {
                            count++;
                            if (fields.VerifySignature(name).Verify()) valid++;
                        }
                    }
                }
                catch (Exception e) { return Fault("SOAP:Client", "SRV0003", "PDF dokument nelze ověřit: " + e.Message); }
                content.Add(new XElement(Voko + "PdfSignatures", new XAttribute("count", count), new XAttribute("valid", valid)));
            }

            XmlNode vokoId = doc.SelectSingleNode("(//@vOKOid)[1]");
            XmlNode requestId = doc.SelectSingleNode("(//*[local-name()='RequestID'])[1]");
            return Envelope(new XElement(Voko + "Response",
                new XAttribute(XNamespace.Xmlns + "vOKO", Voko.NamespaceName),
                vokoId == null ? null : new XAttribute("vOKOid", vokoId.Value),
                new XElement(Voko + "ResponseHeader",
                    new XElement(Voko + "RequestID", requestId?.InnerText),
                    new XElement(Voko + "SOAPAction", soapAction)),
                content));
        }

        /// <summary>
        /// The signer's certificate as the request carries it: X509Data in the signature's KeyInfo,
        /// else the wsse:BinarySecurityToken its SecurityTokenReference points to, else the first one.
        /// </summary>
        private static X509Certificate2 SignerCertificate(XmlDocument doc, XmlElement sig)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            ns.AddNamespace("wsse", WsseNs);
            XmlNode node = sig.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", ns);
            XmlNode uri = sig.SelectSingleNode("ds:KeyInfo/wsse:SecurityTokenReference/wsse:Reference/@URI", ns);
            if (node == null && uri != null) node = WsuSignedXml.ById(doc, uri.Value.TrimStart('#'));
            if (node == null) node = doc.SelectSingleNode("//wsse:BinarySecurityToken", ns);
            return node == null ? null : new X509Certificate2(Convert.FromBase64String(node.InnerText.Trim()));
        }

        private static string Fault(string faultCode, string errorCode, string text)
        {
            return Envelope(new XElement(Soap + "Fault",
                new XElement("faultcode", faultCode),
                new XElement("faultstring", text),
                errorCode == null ? null : new XElement("detail",
                    new XElement(Voko + "Error", new XAttribute(XNamespace.Xmlns + "vOKO", Voko.NamespaceName),
                        new XElement(Voko + "ErrorCode", errorCode),
                        new XElement(Voko + "ErrorDescription", text)))));
        }

        private static string Envelope(XElement content)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP", Soap.NamespaceName),
                new XElement(Soap + "Body", content)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>SignedXml that also finds the elements a WS-Security signature references by wsu:Id.</summary>
        private class WsuSignedXml : SignedXml
        {
            public WsuSignedXml(XmlDocument doc) : base(doc) { }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return base.GetIdElement(document, idValue) ?? ById(document, idValue);
            }

            public static XmlElement ById(XmlDocument doc, string id)
            {
                return (XmlElement)doc.SelectSingleNode("//*[@*[local-name()='Id']='" + id + "']");
            }
        }
    }
}
