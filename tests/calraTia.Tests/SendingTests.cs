/*
 * Tests Com's sending entry points against a responser handler on the test server: Send, Odesli,
 * the Communicate and Comunicate overloads, ComunicateUni, ComunicateS and vytvorDotaz. It also
 * tests the per-address logins kept by SharedComState. Going by the assertions, the handler echoes
 * the request's RequestID and any SOAPAction and reports a valid signature by its subject. It
 * answers malformed or wrongly signed requests with SRV codes. Configuration files are served from
 * the test output's www folder. The remote example hosts are reached only through the proxy, which
 * the proxy variants pass as host and port.
 */
using System;
using System.IO;
using Xunit;

namespace calraTia.Tests
{
    /// <summary>The sending jobs, each through Com against the Responser stand-in.</summary>
    [Collection("env")]
    public class SendingTests
    {
        private const string Url = TestEnvironment.ServerUrl + "responser.ashx";
        // Reachable only through the stand-in used as HTTP proxy.
        private const string RemoteUrl = "http://vokoserver.example/responser.ashx";
        /// <summary>
        /// Serves the files under www/download/private/ax_inst_manual in the test output, which the
        /// GET check compares against.
        /// </summary>
        private const string ConfigUrl = TestEnvironment.ServerUrl + "download/private/ax_inst_manual/";
        private const string RemoteConfigUrl = "http://config.example/download/private/ax_inst_manual/";
        /// <summary>
        /// The RequestID T-1 is what the server echoes, and what the signature test changes to T-2.
        /// </summary>
        private const string Req = "<vOKO:Request vOKOid=\"RCH_GCC01A\" xmlns:vOKO=\"http://www.pds.eu/vOKO/v0200\"><vOKO:UIDkey/><vOKO:RequestHeader><vOKO:RequestID>T-1</vOKO:RequestID></vOKO:RequestHeader></vOKO:Request>";
        private const string Echo = "<vOKO:RequestID>T-1</vOKO:RequestID>";
        /// <summary>
        /// These are the attributes the server writes for a request whose signature verified with
        /// the test certificate.
        /// </summary>
        private static string Signer => "subject=\"" + TestEnvironment.Certificate.Subject + "\" valid=\"true\"";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own Com.
        /// </summary>
        private readonly Com _com = new Com();

        /// <summary>
        /// The server writes the received SOAPAction right after the echoed RequestID, so matching
        /// Echo + Action ties the action to this request.
        /// </summary>
        private static string Action(string soapAction) { return "<vOKO:SOAPAction>" + soapAction + "</vOKO:SOAPAction>"; }

        [Fact]
        public void SendAndOdesliPostWithSoapActionAndGetWithoutInput()
        {
            // With SrvInput and SOAPAction the request is posted, and the response carries the
            // request's vOKOid and the echoed action.
            Response r = _com.Send(new SendConfiguration { SrvUrl = Url, SrvInput = Req, SOAPAction = "urn:akce" });
            Assert.Equal("0", r.ExC);
            Assert.Contains("vOKOid=\"RCH_GCC01A\"", r.resp);
            Assert.Contains(Echo + Action("urn:akce"), r.resp);

            // Without SrvInput, Send fetches the URL, and the body must equal the served file's
            // text exactly.
            r = _com.Send(new SendConfiguration { SrvUrl = ConfigUrl + "configS.xml" });
            Assert.Equal("0", r.ExC);
            Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www/download/private/ax_inst_manual/configS.xml")), r.resp);

            string input = Req, code = null, text = null;
            // Tests three Odesli overloads: the basic one, one with proxy host and port, and one
            // with SOAPAction as the third argument plus a null proxy with port 0.
            Assert.Contains(Echo, _com.Odesli(Url, ref input, null, 0, null, null, false, null, ref code, ref text));
            Assert.Equal("0", code);
            Assert.Contains(Echo, _com.Odesli(RemoteUrl, ref input, null, 0, null, null, false, null, "127.0.0.1", 49207, ref code, ref text));
            Assert.Equal("0", code);
            Assert.Contains(Action("urn:odesli"), _com.Odesli(Url, ref input, "urn:odesli", null, 0, null, null, false, null, null, 0, ref code, ref text));
            Assert.Equal("0", code);
        }

        [Fact]
        public void ErrorAnswersAndFailuresGiveTheirCodeAndText()
        {
            // The server refuses malformed XML with SRV0001 and its message.
            Response r = _com.Send(new SendConfiguration { SrvUrl = Url, SrvInput = "<vOKO:Request" });
            Assert.Equal("SRV0001", r.ExC);
            Assert.StartsWith("Požadavek není správně utvořené XML", r.ExT);
            // A plain SOAP Fault (no vOKO:Error): faultcode and faultstring.
            r = _com.Send(new SendConfiguration { SrvUrl = Url, SrvInput = "<env:Envelope xmlns:env=\"http://www.w3.org/2003/05/soap-envelope\"><env:Body/></env:Envelope>" });
            // A SOAP 1.2 envelope sent to the SOAP 1.1 handler produces a VersionMismatch fault,
            // whose code comes back prefixed with SOAP:.
            Assert.Equal("SOAP:VersionMismatch", r.ExC);
            Assert.Contains("SOAP 1.1", r.ExT);
            // A connection that cannot be made gives X100142 with a non-empty text.
            r = _com.Send(new SendConfiguration { SrvUrl = "http://localhost:1/responser.ashx", SrvInput = Req });
            Assert.Equal("X100142", r.ExC);
            Assert.False(string.IsNullOrEmpty(r.ExT));
        }

        [Fact]
        public void AuthPathNeedsCredentials()
        {
            // RegGUI false prevents a login dialog, so the missing credentials surface as X900001.
            var conf = new SendConfiguration { SrvUrl = TestEnvironment.ServerUrl + "auth/responser.ashx", SrvInput = Req, RegGUI = false };
            Assert.Equal("X900001", _com.Send(conf).ExC);
            conf.SrvLogin = "user";
            conf.SrvPwd = "heslo";
            Response r = _com.Send(conf);
            Assert.Equal("0", r.ExC);
            Assert.Contains(Echo, r.resp);
        }

        [Fact]
        public void SharedComStateKeepsALoginPerAddress()
        {
            SharedComState.SetCredential("prvni", "h1", new Uri("http://server-a.example/"));
            SharedComState.SetCredential("druhy", "h2", new Uri("http://server-b.example/"));
            // A second login for the same address replaces the first, so the first address then
            // yields treti.
            SharedComState.SetCredential("treti", "h3", new Uri("http://server-a.example/"));
            string login = null, password = null;
            Assert.True(SharedComState.GetCredential(ref login, ref password, new Uri("http://server-a.example/")));
            Assert.Equal("treti/h3", login + "/" + password);
            Assert.True(SharedComState.GetCredential(ref login, ref password, new Uri("http://server-b.example/")));
            Assert.Equal("druhy/h2", login + "/" + password);
            // An address with no stored login returns false.
            Assert.False(SharedComState.GetCredential(ref login, ref password, new Uri("http://server-c.example/")));
        }

        [Fact]
        public void CommunicateBuildsAndSendsTheQuery()
        {
            const string config = "<vOKO:Config xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\"><vOKO:srvURL>{0}</vOKO:srvURL><vOKO:envelopeType>SOA</vOKO:envelopeType><vOKO:SOAPAction>urn:komunikace</vOKO:SOAPAction></vOKO:Config>";
            const string proxy = "<ProxyConfiguration xmlns=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\"><proxyAddress>127.0.0.1</proxyAddress><proxyPort>49207</proxyPort></ProxyConfiguration>";
            // Sends the same target four ways: configuration XML, configuration XML with proxy
            // XML, a CommunicateConfiguration object, and that object with a ProxyConfiguration.
            // Every result must be a SOA envelope containing the echo and the action.
            foreach (Response r in new[] {
                _com.Communicate(string.Format(config, Url), Req),
                _com.Communicate(string.Format(config, RemoteUrl), Req, proxy),
                _com.Communicate(new CommunicateConfiguration { SrvUrl = Url, Envelope = Envelope.SOA, SOAPAction = "urn:komunikace" }, Req),
                _com.Communicate(new CommunicateConfiguration { SrvUrl = RemoteUrl, Envelope = Envelope.SOA, SOAPAction = "urn:komunikace" }, Req,
                    new ProxyConfiguration { ProxyUri = "127.0.0.1", ProxyPort = 49207 }) })
            {
                Assert.Equal("0", r.ExC);
                Assert.StartsWith("<SOAP:Envelope", r.resp);
                Assert.Contains(Echo + Action("urn:komunikace"), r.resp);
            }
        }

        [Fact]
        public void ComunicateUniSendsByTheFetchedConfiguration()
        {
            // The fetched configTssl.xml supplies the address and a SOAPAction of vOKO/ followed
            // by the request's vOKOid.
            foreach (Response r in new[] { _com.ComunicateUni(ConfigUrl + "configTssl.xml", Req), _com.ComunicateUni(RemoteConfigUrl + "configTssl.xml", Req, "127.0.0.1", 49207) })
            {
                Assert.Equal("0", r.ExC);
                Assert.Contains(Echo + Action("vOKO/RCH_GCC01A"), r.resp);
            }
            // A configuration the server does not have gives X100142 with 404 in its text, the
            // same code as an unreachable server.
            Response missing = _com.ComunicateUni(ConfigUrl + "neni.xml", Req);
            Assert.Equal("X100142", missing.ExC);
            Assert.Contains("404", missing.ExT);
        }

        [Fact]
        public void ComunicateSSendsTheSignedEpoRequest()
        {
            const string podani = "<podani id=\"P-42\"><subjekt szrid=\"SZR-7\">Jan Novak</subjekt></podani>";
            // ComunicateS puts the podani into an EPO_ZAD01 request and signs it with the test
            // certificate.
            foreach (Response r in new[] { _com.ComunicateS(ConfigUrl + "configS.xml", podani), _com.ComunicateS(RemoteConfigUrl + "configS.xml", podani, "127.0.0.1", 49207) })
            {
                Assert.Equal("0", r.ExC);
                Assert.Contains("vOKOid=\"EPO_ZAD01\"", r.resp);
                Assert.Contains(Signer, r.resp);
            }
            // configSNewer.xml is refused by throwing XVersion002 instead of returning a Response.
            Assert.Equal("XVersion002", Assert.Throws<ResponseException>(() => _com.ComunicateS(ConfigUrl + "configSNewer.xml", podani)).ErrCode);
        }

        [Fact]
        public void ComunicateOverloadsSendByTheirParameters()
        {
            string input = Req, code = null, text = null;
            // Login and password reach the server: the /auth/ path answers.
            Assert.Contains(Echo, _com.Comunicate(TestEnvironment.ServerUrl + "auth/responser.ashx", ref input, null, null, "", 0, "user", "heslo", null, null, "SOA",
                0, null, "", false, false, "", null, null, null, null, null, ref code, ref text));
            Assert.Equal("0", code);
            // This overload adds the proxy host and port just before the ref parameters. The next
            // one passes one more null ahead of them.
            Assert.Contains(Echo, _com.Comunicate(RemoteUrl, ref input, null, null, "", 0, null, null, null, null, "SOA",
                0, null, "", false, false, "", null, null, null, null, "127.0.0.1", 49207, ref code, ref text));
            Assert.Equal("0", code);
            Assert.Contains(Echo, _com.Comunicate(RemoteUrl, ref input, null, null, "", 0, null, null, null, null, "SOA",
                0, null, "", false, false, "", null, null, null, null, null, "127.0.0.1", 49207, ref code, ref text));
            Assert.Equal("0", code);
            // The longest overload, with VOKO as the signing setting, returns a signed request
            // that the server verifies.
            string signed = _com.Comunicate(Url, ref input, null, null, "", 0, null, null, null, null, "SOA",
                0, null, "VOKO", false, false, "", null, null, null, false, null, null, null, null, 0, ref code, ref text);
            Assert.Equal("0", code);
            Assert.Contains(Signer, signed);
        }

        [Fact]
        public void VytvorDotazBuildsTheRequestTheServerChecks()
        {
            string input = Req, code = null, text = null;
            // vytvorDotaz builds the query and returns it, here as a SOAP envelope around the
            // request.
            string built = _com.vytvorDotaz(ref input, null, null, null, "", 0, null, "SOA", 0, null, "", false, false, "", null, null, null, null, null, ref code, ref text);
            Assert.Equal("0", code);
            Assert.StartsWith("<SOAP:Envelope", built);
            Assert.Contains(Echo, built);

            // With VOKO as the eleventh argument the built query is signed, and Send then gives it
            // to the server to verify.
            built = _com.vytvorDotaz(ref input, null, null, null, "", 0, null, "SOA", 0, null, "VOKO", false, false, "", null, null, null, false, null, null, null, ref code, ref text);
            Assert.Equal("0", code);
            Assert.Contains(Signer, _com.Send(new SendConfiguration { SrvUrl = Url, SrvInput = built }).resp);
            // A request changed after signing fails the server's check.
            Response r = _com.Send(new SendConfiguration { SrvUrl = Url, SrvInput = built.Replace("T-1", "T-2") });
            Assert.Equal("SRV0002", r.ExC);
            Assert.Equal("Podpis požadavku není platný.", r.ExT);
        }
    }
}
