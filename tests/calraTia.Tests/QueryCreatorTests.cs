/*
 * Tests the query builder behind Com.Communicate, Com.CreateQuery and vytvorDotaz by checking the
 * XML it produces. Query fills a CommunicateConfiguration from string settings and returns the
 * Response. Select runs XPath with prefixes for the vOKO, SOAP and BizTalk header namespaces. The
 * tests cover envelope wrapping, refused envelope names, filling UIDkey from a registry identity,
 * and writing AddFiles into the query's temp folder. They also cover input error codes and how a
 * configuration document maps onto the configuration object.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace calraTia.Tests
{
    /// <summary>The query builder (Com.CreateQuery, vytvorDotaz, Communicate) on its XML paths.</summary>
    [Collection("env")]
    public class QueryCreatorTests
    {
        private const string Ns = "http://vOKOserver/vOKO/XSD/vOKO/v0100";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        /// <summary>
        /// The XML declaration stays in the input so the tests can check that it never reaches the
        /// output. UIDkey is left empty for the identity test to fill.
        /// </summary>
        private const string Request = "<?xml version=\"1.0\" encoding=\"utf-8\"?><vOKO:Request xmlns:vOKO=\"" + Ns + "\"><vOKO:UIDkey/><vOKO:Data>x</vOKO:Data></vOKO:Request>";

        private static Response Query(string input, string envelope, string appendIAA = "0", string secSign = null, string systemId = null)
        {
            // Settings go in as strings through the AsString properties, the form a configuration
            // document would give. Null leaves a setting unset.
            var conf = new CommunicateConfiguration { EnvelopeAsString = envelope, AppendIAAAsString = appendIAA, SecSignAsString = secSign, SystemID = systemId };
            return new Com().Communicate(conf, input);
        }

        private static XmlNodeList Select(string xml, string xpath)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var nm = new XmlNamespaceManager(doc.NameTable);
            nm.AddNamespace("v", Ns);
            nm.AddNamespace("s", SoapNs);
            // These three prefixes are needed only by the SOB header XPath.
            nm.AddNamespace("eps", "http://schemas.biztalk.org/btf-2-0/endpoints");
            nm.AddNamespace("prop", "http://schemas.biztalk.org/btf-2-0/properties");
            nm.AddNamespace("srv", "http://schemas.biztalk.org/btf-2-0/services");
            return doc.SelectNodes(xpath, nm);
        }

        /// <summary>
        /// With NO, Request stays the root. SOA and SOW put it in a SOAP Body under a Header, and
        /// SOB's Header carries the BizTalk endpoints, properties and services. The last row sends
        /// a request that is already inside a SOAP Envelope.
        /// </summary>
        [Theory]
        [InlineData("NO", false, "/v:Request/v:Data")]
        [InlineData("SOA", false, "/s:Envelope[s:Header]/s:Body/v:Request/v:Data")]
        [InlineData("SOB", false, "/s:Envelope[s:Header[eps:endpoints/eps:to/eps:address and prop:properties/prop:identity and srv:services/srv:commitmentReceiptRequest]]/s:Body/v:Request/v:Data")]
        [InlineData("SOW", false, "/s:Envelope[s:Header]/s:Body/v:Request/v:Data")]
        [InlineData("SOA", true, "/s:Envelope/s:Body/v:Request/v:Data")]
        public void EnvelopeWrapsTheRequestOnce(string envelope, bool alreadyWrapped, string xpath)
        {
            // The wrapped input drops the XML declaration: Substring starts two characters past
            // "?>", at the Request element.
            string input = alreadyWrapped ? "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + Request.Substring(Request.IndexOf("?>") + 2) + "</soap:Body></soap:Envelope>" : Request;
            Response r = Query(input, envelope);
            Assert.Equal("0", r.ExC);
            Assert.DoesNotContain("<?xml", r.resp);
            // One match for the envelope path plus one Data element in the whole output shows the
            // request was wrapped exactly once, including when it arrived already wrapped.
            Assert.Equal(1, Select(r.resp, xpath).Count);
            Assert.Equal(1, Select(r.resp, "//v:Data").Count);
        }

        [Theory]
        [InlineData("ISVS")]
        [InlineData("SOW3")]
        [InlineData("PVS")]
        public void UnsupportedEnvelopesGiveX111113(string envelope)
        {
            // These names come back as X111113 in the Response rather than as an exception.
            Assert.Equal("X111113", Query(Request, envelope).ExC);
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void AppendIaaFillsUidKeyFromTheStoredIdentity(string appendIAA)
        {
            var cert = TestEnvironment.Certificate;
            // The object itself is not kept. The test relies on its construction storing identity
            // TestE under the registry key that finally deletes.
            new VokoRegistryIdentity("TestE", "12345678") { CertHash = cert.GetCertHashString(), IdentValue = "12345678", IdentType = "userID" };
            try
            {
                // the identity's certificate is looked up with error dialogs: make sure none comes
                Assert.True(VokoCertificate.GetCertByHash(cert.GetCertHashString(), false).HasPrivateKey);
                // Passes envelope SOA, appendIAA as given, VOKO signing, and TestE as the system
                // ID that selects the stored identity.
                Response r = Query(Request, "SOA", appendIAA, "VOKO", "TestE");
                Assert.True(r.ExC == "0", r.ExT);
                // UIDkey must be followed directly by a TimeStamp of type base, and that by
                // AppInfo.
                XmlElement uid = (XmlElement)Select(r.resp, "//v:Request/v:UIDkey[following-sibling::*[1][self::v:TimeStamp[@type='base']]/following-sibling::*[1][self::v:AppInfo]]").Item(0);
                Assert.NotNull(uid);
                // The time stamp has whole seconds and a signed hours:minutes offset, with no
                // fraction.
                Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d[+-]\d\d:\d\d$", uid.NextSibling.InnerText);
                Assert.Equal(1, Select(r.resp, "//v:AppInfo/v:AppModule[@id='calraTia.dll' and @version='" + Com.ComLibVersion + "']").Count);
                // Level 1 fills only userID and certificateSN. Level 2 also fills the owner, the
                // full certificate subject as organization, the issuer and the email, which
                // otherwise stay empty.
                Assert.Equal("12345678", uid.GetAttribute("userID"));
                Assert.Equal(cert.GetSerialNumberString(), uid.GetAttribute("certificateSN"));
                bool extended = appendIAA == "2";
                Assert.Equal(extended ? "Test Podepisovatel" : "", uid.GetAttribute("certificateOwner"));
                Assert.Equal(extended ? cert.Subject : "", uid.GetAttribute("certificateOrganization"));
                Assert.Equal(extended ? "Testovaci Organizace" : "", uid.GetAttribute("certificateIssuer"));
                Assert.Equal(extended ? "test@example.cz" : "", uid.GetAttribute("email"));
                // VOKO signing adds a Security header, matched here by local name only.
                Assert.Equal(1, Select(r.resp, "/s:Envelope/s:Header/*[local-name()='Security']").Count);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\PDS\\vOKO\\Identity\\TestE");
                TestEnvironment.UseTestCertificate();
            }
        }

        [Fact]
        public void AppendIaaWithoutRequestOrDocumentGivesX19001092()
        {
            // With appendIAA at 1, a root that is neither Request nor a document is refused with
            // X19001092.
            Assert.Equal("X19001092", Query("<vOKO:Other xmlns:vOKO=\"" + Ns + "\"><vOKO:UIDkey/></vOKO:Other>", "NO", "1", null, "TestE").ExC);
        }

        [Fact]
        public void AddFilesAreSavedIntoTheQueryTempFolderByName()
        {
            Func<string, string> b64 = t => Convert.ToBase64String(Encoding.UTF8.GetBytes(t));
            // Any file in the test program's folder can serve as the local: source.
            string local = Path.GetFileName(Directory.GetFiles(Application.StartupPath)[0]);
            // Builds four File entries in three namespaces: a name attribute, and fileName with
            // fileExtension. There is also a name holding .. and both separators, and a local:
            // name that reaches an existing file by a relative path out of and back into the
            // startup folder.
            string files = "<vOKO:AddFiles xmlns:vOKO=\"" + Ns + "\" xmlns:v2=\"http://www.pds.eu/vOKO/v0200\" xmlns:e=\"http://www.pds.eu/vOKO/v0200/eSPI\">" +
                "<vOKO:File name=\"a.txt\">" + b64("A") + "</vOKO:File>" +
                "<v2:File fileName=\"b\" fileExtension=\"xsl\">" + b64("B") + "</v2:File>" +
                "<e:File name=\"..\\sub/c.txt\">" + b64("C") + "</e:File>" +
                "<vOKO:File name=\"local:../" + Path.GetFileName(Application.StartupPath) + "/" + local + "\"/></vOKO:AddFiles>";
            // CreateQuery is called directly on QueryCreator so that TempPath, the folder the
            // files went to, can be read afterwards.
            var qc = new QueryCreator(new CommunicateConfiguration { SrvInput = Request, EnvelopeAsString = "NO", AddFilesAsString = files });
            qc.CreateQuery();
            string dir = qc.TempPath.Replace('\\', '/');
            Assert.Equal("A", File.ReadAllText(dir + "/a.txt"));
            Assert.Equal("B", File.ReadAllText(dir + "/b.xsl"));
            // Both separators are removed from the name, so ..\sub/c.txt lands in the temp folder
            // itself as ..subc.txt.
            Assert.Equal("C", File.ReadAllText(dir + "/..subc.txt"));
            // The local: file is copied in under its bare file name.
            Assert.Equal(File.ReadAllBytes(Application.StartupPath + "/" + local), File.ReadAllBytes(dir + "/" + local));
            // Exactly these four files are written, nothing more.
            Assert.Equal(4, Directory.GetFiles(dir).Length);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InputErrorsGiveTheirCodes()
        {
            // Input that is not XML gives X100001 in the Response.
            Assert.Equal("X100001", Query("no xml", "NO").ExC);
            // SecCrypt set on its own gives X000003. EverySettingOfAConfigDocumentReachesTheQuery
            // sets it together with srvCert and succeeds.
            Assert.Equal("X000003", new Com().Communicate(new CommunicateConfiguration { SecCrypt = true }, Request).ExC);
            // CreateQuery reports empty input by throwing ResponseException rather than returning
            // a Response.
            Assert.Equal("X000002", Assert.Throws<ResponseException>(() => new Com().CreateQuery(new CommunicateConfiguration { SrvInput = "" })).ErrCode);
        }

        [Fact]
        public void EverySettingOfAConfigDocumentReachesTheQuery()
        {
            // The element names mix cases (SrvLogin, Envelope, proxyPort). Both Envelope (SOB) and
            // envelopeType (SOA) are given, and the asserted outcome is SOA. addFiles carries
            // escaped XML as text.
            string config = "<Config xmlns=\"" + Ns + "\"><srvCert>CERT</srvCert><processType>XSL</processType><srvAut>2</srvAut><SrvLogin>jan</SrvLogin>" +
                "<srvPwd>heslo</srvPwd><srvUcer>12345678</srvUcer><uidPath>_RegistryMode_</uidPath><Envelope>SOB</Envelope><envelopeType>SOA</envelopeType>" +
                "<appendIAA>none</appendIAA><systemID>TestE</systemID><secSign>ares</secSign><secCrypt>true</secCrypt><regGUI>false</regGUI><ucsType>N</ucsType>" +
                "<LdapPassword>lp</LdapPassword><LdapPasswordHash>lph</LdapPasswordHash><showBeforeSign>false</showBeforeSign><xsltType>Path</xsltType>" +
                "<xsltPath>form.xsl</xsltPath><SOAPAction>urn:act</SOAPAction><SignatureHashAlgorithm>SHA512</SignatureHashAlgorithm>" +
                "<TimeStampUrl>http://ts/</TimeStampUrl><AppendTimeStamp>true</AppendTimeStamp><TimeStampHashAlgorithm>SHA256</TimeStampHashAlgorithm>" +
                "<DoNotShowXmlTxt>true</DoNotShowXmlTxt><proxyAddress>proxy</proxyAddress><proxyPort>8080</proxyPort>" +
                "<addFiles>&lt;vOKO:AddFiles xmlns:vOKO=\"" + Ns + "\"/&gt;</addFiles></Config>";
            // as Com.Communicate(configXml, inputXml) reads it; the query keeps this object as its Conf
            CommunicateConfiguration c = new Serializer<CommunicateConfiguration>().Deserialize(config, Ns);
            // secCrypt is true here together with srvCert, and the query still succeeds.
            Response r = new Com().Communicate(c, Request);
            Assert.Equal("0", r.ExC);
            Assert.Equal(1, Select(r.resp, "/s:Envelope/s:Body/v:Request").Count);
            // Lower-case text maps onto upper-case enum members, for example none to
            // AppendIAA.NONE and ares to SecSign.ARES, while srvAut arrives as the int 2.
            Assert.Equal(new object[] { "CERT", ProcessType.XSL, 2, "jan", "heslo", "12345678", "_RegistryMode_", Envelope.SOA, AppendIAA.NONE, "TestE", SecSign.ARES, true, false, UcsType.N, "lp", "lph", false, "Path", "form.xsl" },
                new object[] { c.SrvCert, c.ProcessType, c.SrvAut, c.SrvLogin, c.SrvPwd, c.SrvUcer, c.UidPath, c.Envelope, c.AppendIAA, c.SystemID, c.SecSign, c.SecCrypt, c.RegGUI, c.UcsType, c.LdapPassword, c.LdapPasswordHash, c.ShowBeforeSign, c.XsltType, c.XsltPath });
            Assert.NotNull(c.AddFiles);
            AdditionalParams a = c.AdditionalParams;
            // SOAPAction, the time-stamp settings and DoNotShowXmlTxt end up in AdditionalParams.
            // The hash algorithms and the proxy stay on the configuration itself, with
            // proxyAddress filling ProxyUri.
            Assert.Equal(new object[] { "urn:act", "http://ts/", true, true, Pds.Crypto.SigHashAlgorithm.SHA512, Pds.Crypto.SigHashAlgorithm.SHA256, "proxy", 8080 },
                new object[] { a.SOAPAction, a.TimeStampUrl, a.AppendTimeStamp, a.DoNotShowXmlTxt, c.SignatureHashAlgorithm, c.TimeStampHashAlgorithm, c.ProxyUri, c.ProxyPort });
        }

        [Fact]
        public void UnknownEnvelopeNameGivesXConf002InVytvorDotazAndXConf003InAFetchedConfiguration()
        {
            string input = Request, code = null, text = null;
            // The eighth argument is the envelope name. SOAP is not a valid one, so vytvorDotaz
            // throws XConf002 with the setting's name as its first replacement.
            var e = Assert.Throws<ResponseException>(() => new Com().vytvorDotaz(ref input, null, null, null, null, 0, null, "SOAP", 0, null, null, false, false, null, null, null, null, null, null, ref code, ref text));
            Assert.Equal(new[] { "XConf002", "Envelope" }, new[] { e.ErrCode, e.Replacement[0] });
            // The same fault in a configuration fetched by ComunicateUni comes back as XConf003 in
            // the Response instead of as an exception.
            Assert.Equal("XConf003", new Com().ComunicateUni(TestEnvironment.ServerUrl + "test-e/bad-envelope.xml", Request).ExC);
        }
    }
}
