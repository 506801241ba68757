using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Pds.Crypto;
using Xunit;

namespace calraTia.Tests
{
    /// <summary>Signing jobs through calraTia: WS-Security of requests, SHA512HASH and PDF signatures.</summary>
    [Collection("env")]
    public class SigningTests
    {
        private const string Input = "<vOKO:Request xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\"><vOKO:Data>dotaz</vOKO:Data></vOKO:Request>";
        private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string WsaNs = "http://www.w3.org/2005/08/addressing";

        private static XmlDocument CreateQuery(CommunicateConfiguration conf, string input = Input)
        {
            conf.SrvInput = input;
            // PreserveWhitespace keeps the text nodes the digests were computed over. Dropping
            // them can change the canonical form and fail the check.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(new Com().CreateQuery(conf).resp);
            return doc;
        }

        private static XmlElement Signature(XmlDocument doc)
        {
            return (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
        }

        private static XmlElement SoapChild(XmlNode parent, string localName)
        {
            // Single matches by local name whatever the prefix, and also asserts the child is
            // unique.
            return parent.ChildNodes.OfType<XmlElement>().Single(e => e.LocalName == localName);
        }

        /// <summary>The signature checks against the test certificate carried as the token, over exactly these elements.</summary>
        private static void AssertSoapSigned(XmlDocument doc, params XmlElement[] signed)
        {
            string token = doc.GetElementsByTagName("BinarySecurityToken", WsseNs)[0].InnerText;
            Assert.Equal(TestEnvironment.Certificate.RawData, Convert.FromBase64String(token));
            // SignedXml's own Id lookup reads only unprefixed Id, id and ID attributes. References
            // to wsu:Id would not resolve without this override.
            var signedXml = new WsuSignedXml(doc);
            signedXml.LoadXml(Signature(doc));
            // true means signature only: the certificate chain is not validated, so the test
            // certificate needs no trust.
            Assert.True(signedXml.CheckSignature(TestEnvironment.Certificate, true));
            // The references must appear in exactly this order.
            Assert.Equal(signed.Select(e => "#" + e.GetAttribute("Id", WsuNs)), signedXml.SignedInfo.References.Cast<Reference>().Select(r => r.Uri));
        }

        private class WsuSignedXml : SignedXml
        {
            public WsuSignedXml(XmlDocument doc) : base(doc) { }
            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                // SingleOrDefault throws on a duplicated wsu:Id. A missing one gives null, and the
                // check fails.
                return doc.SelectNodes("//*").OfType<XmlElement>().SingleOrDefault(e => e.GetAttribute("Id", WsuNs) == id);
            }
        }

        [Theory]
        [InlineData(SecSign.VOKO, "rsa-sha256")]
        [InlineData(SecSign.VOKO512, "rsa-sha512")]
        public void VokoQueryIsSignedWithAddressingHeaders(SecSign secSign, string signatureMethod)
        {
            // The same URL must show in both wsa:To and wsa:Action.
            const string url = "https://vokoserver.example/ws/dotaz";
            XmlDocument doc = CreateQuery(new CommunicateConfiguration { SecSign = secSign, Envelope = Envelope.SOA, SrvUrl = url });
            XmlElement header = SoapChild(doc.DocumentElement, "Header");
            XmlElement action = (XmlElement)header.GetElementsByTagName("Action", WsaNs)[0];
            XmlElement to = (XmlElement)header.GetElementsByTagName("To", WsaNs)[0];
            Assert.Equal(url, to.InnerText);
            Assert.Equal(url, action.InnerText);
            AssertSoapSigned(doc, SoapChild(doc.DocumentElement, "Body"), action, to);
            Assert.EndsWith(signatureMethod, ((XmlElement)Signature(doc).GetElementsByTagName("SignatureMethod", SignedXml.XmlDsigNamespaceUrl)[0]).GetAttribute("Algorithm"));
        }

        [Fact]
        public void SowEnvelopeWithSigningIsWrappedWithSoapEnvAndSigned()
        {
            XmlDocument doc = CreateQuery(new CommunicateConfiguration { SecSign = SecSign.ARES, Envelope = Envelope.SOW });
            Assert.Equal("SOAP-ENV", doc.DocumentElement.Prefix);
            XmlElement body = SoapChild(doc.DocumentElement, "Body");
            Assert.Equal("Request", body.FirstChild.LocalName);
            AssertSoapSigned(doc, body);
        }

        [Fact]
        public void Sha512HashIsKeyedWithThePasswordHash()
        {
            // The HMAC key is the UTF-8 bytes of the Base64 text, not the raw digest. A 64-byte
            // SHA-512 digest gives 88 Base64 characters, so the key is 88 bytes.
            string hash = Convert.ToBase64String(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes("heslo")));
            // The plain password and its configured hash give the same key.
            foreach (var conf in new[] { new CommunicateConfiguration { LdapPassword = "heslo" }, new CommunicateConfiguration { LdapPasswordHash = hash } })
            {
                conf.SecSign = SecSign.SHA512HASH;
                conf.Envelope = Envelope.NO;
                XmlDocument doc = CreateQuery(conf);
                // With Envelope NO the signature is enveloped directly under the root.
                Assert.Same(doc.DocumentElement, Signature(doc).ParentNode);
                var signedXml = new SignedXml(doc);
                signedXml.LoadXml(Signature(doc));
                Assert.True(signedXml.CheckSignature(new HMACSHA512(Encoding.UTF8.GetBytes(hash))));
                // A wrong key must fail, so the passing check is not vacuous.
                Assert.False(signedXml.CheckSignature(new HMACSHA512(Encoding.UTF8.GetBytes("jine"))));
            }
        }

        /// <summary>
        /// pdfa only adds XMP metadata declaring pdfaid part 1, conformance B.
        /// </summary>
        private static string MakePdf(bool pdfa)
        {
            var ms = new MemoryStream();
            var document = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(document, ms);
            if (pdfa)
            {
                writer.XmpMetadata = Encoding.UTF8.GetBytes("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
                    "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\" pdfaid:part=\"1\" pdfaid:conformance=\"B\"/></rdf:RDF></x:xmpmeta>");
            }
            document.Open();
            document.Add(new Paragraph("Testovaci dokument"));
            document.Close();
            // MemoryStream.ToArray still works after Close has closed the stream.
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Signs the PDF as a form request (ProcessType PDF, pdfInBase64): CreateQuery hands it through
        /// PdfConvertorEO to PdfUtility.SignPdf; gives the PDF of the answer.
        /// </summary>
        private static string SignPdf(string pdf, string extra = "", Action<CommunicateConfiguration> configure = null)
        {
            var conf = new CommunicateConfiguration { SecSign = SecSign.PDF, Envelope = Envelope.NO, ProcessType = ProcessType.PDF };
            configure?.Invoke(conf);
            // duvodPodpisu becomes the signature reason. extra is inserted before pdfInBase64.
            XmlDocument doc = CreateQuery(conf, "<d:Formular xmlns:d=\"Documents\"><d:guid>4f1c</d:guid><d:duvodPodpisu>Schváleno</d:duvodPodpisu>" +
                "<d:mistoPodpisu>Praha</d:mistoPodpisu>" + extra + "<d:pdfInBase64>" + pdf + "</d:pdfInBase64></d:Formular>");
            return doc.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText;
        }

        /// <summary>Every signature of the document verifies with iTextSharp; gives them by field name.</summary>
        private static Dictionary<string, PdfPkcs7> Verify(string pdf)
        {
            AcroFields fields = new PdfReader(Convert.FromBase64String(pdf)).AcroFields;
            var signatures = fields.GetSignatureNames().ToDictionary(n => n, n => fields.VerifySignature(n));
            Assert.All(signatures.Values, p => Assert.True(p.Verify()));
            // The .NET serial is hex text, so it is read in radix 16 to compare with the serial
            // BouncyCastle reports.
            Assert.All(signatures.Values, p => Assert.Equal(new Org.BouncyCastle.Math.BigInteger(TestEnvironment.Certificate.GetSerialNumberString(), 16), p.SigningCertificate.SerialNumber));
            return signatures;
        }

        [Fact]
        public void SignPdfSignsAndSigningAgainAppendsSoBothVerify()
        {
            string once = SignPdf(MakePdf(false));
            PdfPkcs7 first = Verify(once).Values.Single();
            Assert.Equal("Schváleno", first.Reason);
            Assert.Null(first.TimeStampToken);

            string twice = SignPdf(once, "<d:visibleSignature><d:style>0</d:style></d:visibleSignature>");
            byte[] onceBytes = Convert.FromBase64String(once), twiceBytes = Convert.FromBase64String(twice);
            // Signing again must be an incremental update. The first file is a byte prefix of the
            // second, or the first signature would break.
            Assert.Equal(onceBytes, twiceBytes.Take(onceBytes.Length));
            Assert.Equal(2, Verify(twice).Count);
            Assert.Contains("calraTia-podpis", Verify(twice).Keys);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(file, twiceBytes);
            // pdfsig must be on PATH. It is a second, independent verifier of both signatures.
            var pdfsig = Process.Start(new ProcessStartInfo("pdfsig", file) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading stdout before WaitForExit keeps a full pipe buffer from blocking the
            // process.
            string report = pdfsig.StandardOutput.ReadToEnd();
            pdfsig.WaitForExit();
            File.Delete(file);
            Assert.Equal(2, report.Split('\n').Count(l => l.Contains("Signature Validation: Signature is Valid.")));
            Assert.Contains("ETSI.CAdES.detached", report);
        }

        [Fact]
        public void SignedPdfaAsksBeforeAnotherSignatureAndCancelStopsIt()
        {
            string once = SignPdf(MakePdf(true));
            string asked = null;
            // Registered before SignPdf, since the dialog appears during it. Cancel must stop with
            // X111111.
            TestEnvironment.WhenShown<Form>(f => { asked = f.Text; f.DialogResult = DialogResult.Cancel; });
            Assert.Equal("X111111", Assert.Throws<ResponseException>(() => SignPdf(once)).ErrCode);
            Assert.Equal("Pozor", asked);
        }

        [Fact]
        public void TimestampServerOfTheRequestStampsTheSignatureWithItsOwnHash()
        {
            // iTextSharp checks the imprint only with SHA-1, so the timestamp hash is set to that.
            // The server's login (the stand-in's, under /auth/) is the one in the user's settings.
            string signed;
            using (RegistryKey voko = DialogTests.Voko)
            {
                voko.SetValue("tsLogin", "user");
                voko.SetValue("tsPassword", "heslo");
                // The finally block removes both values even when signing fails, so no later test
                // sees them.
                try { signed = SignPdf(MakePdf(false), configure: c => { c.TimeStampUrl = TestEnvironment.ServerUrl + "auth/tsa"; c.AppendTimeStamp = true; c.TimeStampHashAlgorithm = SigHashAlgorithm.SHA1; }); }
                finally { voko.DeleteValue("tsLogin"); voko.DeleteValue("tsPassword"); }
            }
            PdfPkcs7 signature = Verify(signed).Values.Single();
            // The signature digest stays SHA256 while the timestamp imprint uses SHA-1, OID
            // 1.3.14.3.2.26.
            Assert.Equal("SHA256", signature.GetHashAlgorithm());
            Assert.Equal("1.3.14.3.2.26", signature.TimeStampToken.TimeStampInfo.MessageImprintAlgOid);
            Assert.True(signature.VerifyTimestampImprint());
        }

        [Fact]
        public void WithoutReachableTimestampServerSigningWarnsAndGoesOnWithoutTimestamp()
        {
            string warned = null;
            TestEnvironment.WhenShown<Form>(f => { warned = f.Text; f.DialogResult = DialogResult.OK; });
            // No TimeStampUrl is given. Confirming the warning with OK lets signing go on without
            // a timestamp token.
            string signed = SignPdf(MakePdf(false), configure: c => c.AppendTimeStamp = true);
            Assert.Equal("Pozor", warned);
            Assert.Null(Verify(signed).Values.Single().TimeStampToken);
        }
    }
}
