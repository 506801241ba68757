/*
 * Wraps an XML document in a SOAP 1.1 envelope. A document whose root is already an Envelope in
 * the SOAP envelope namespace is copied unchanged. Any other document has its root element placed
 * inside a newly built Body.
 */
using System.Xml;

namespace calraTia
{
    internal class SoapEnvelope : XmlDocument
    {
        private const string SoapPrefix = "soap";
        private string EnvelopePrefix;
        private string HeaderPrefix;
        private string BodyPrefix;

        public XmlElement Envelope;
        public XmlElement Header;
        public XmlElement Body;

        private string SoapNS = "http://schemas.xmlsoap.org/soap/envelope/";

        public SoapEnvelope(XmlDocument xmldoc, string envelopePrefix, string headerPrefix, string bodyPrefix)
        {
            XmlNamespaceManager nm = new XmlNamespaceManager(xmldoc.CreateNavigator().NameTable);
            nm.AddNamespace(SoapPrefix, SoapNS);
            // The input must have a root element. On this early return, Envelope, Header, Body and
            // the prefixes all stay null.
            if (xmldoc.DocumentElement.LocalName == "Envelope" && xmldoc.DocumentElement.NamespaceURI == SoapNS)
            {
                InnerXml = xmldoc.OuterXml;
                return;
            }

            this.EnvelopePrefix = envelopePrefix;
            this.HeaderPrefix = headerPrefix;
            this.BodyPrefix = bodyPrefix;
            XmlElement rootNode = CreateElement("Envelope", SoapNS);
            rootNode.Prefix = EnvelopePrefix;
            AppendChild(rootNode);
            Envelope = DocumentElement;
            // Header must be created before Body because both append to Envelope, and the order of
            // these calls sets the order of the elements.
            Header = CreateHeader();
            Body = CreateBody();

            // The payload's root element is inserted as markup text under Body; an XML declaration
            // of the source document stays out, as it may not stand inside an element.
            Body.InnerXml = xmldoc.DocumentElement.OuterXml;
            // Set after the content is built, so it only affects later loading and saving of this
            // document.
            PreserveWhitespace = true;
        }


        private XmlElement CreateHeader()
        {
            XmlElement rootNode = CreateElement("Header", SoapNS);
            rootNode.Prefix = HeaderPrefix;
            Envelope.AppendChild(rootNode);
            return rootNode;
        }


        private XmlElement CreateBody()
        {
            XmlElement rootNode = CreateElement("Body", SoapNS);
            rootNode.Prefix = BodyPrefix;
            Envelope.AppendChild(rootNode);
            return rootNode;
        }
    }
}
