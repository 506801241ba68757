/*
 * Tests Com's e-mail sending, Configuration.Create, the settings given as additional parameters,
 * and how a configuration that cannot be fetched is reported. The e-mail tests point APPDATA at a
 * throwaway folder whose vOKO\vOKO.xml holds the SMTP settings. They then call ComunicateMail
 * against a netDumbster server on a free loopback port, or against a port where nothing listens.
 * Results come back through ref arguments: code holds "0" or an error code, text the message, and
 * input the created document. The "env" collection makes xUnit run these tests one at a time
 * together with DialogTests, which matters because APPDATA is shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using netDumbster.smtp;
using Xunit;

namespace calraTia.Tests
{
    /// <summary>Com's e-mail method, the user settings it reads, and the parameters that reach the configuration.</summary>
    [Collection("env")]
    public class ComTests
    {
        /// <summary>
        /// The checks look for vOKOid RCH_GCC01A and RequestID TESTER-test/2009/RCH_GCC01A in what
        /// comes back, and the stub VokoService copies the first vOKOid attribute and the first
        /// RequestID element into its answer.
        /// </summary>
        internal const string Request = "<vOKO:Request vOKOid=\"RCH_GCC01A\" xmlns:vOKO=\"http://www.pds.eu/vOKO/v0200\"><vOKO:UIDkey/><vOKO:RequestHeader><vOKO:RequestID>TESTER-test/2009/RCH_GCC01A</vOKO:RequestID></vOKO:RequestHeader><vOKO:RequestContent><x:REQUEST xmlns:x=\"urn:x\"><x:GETDATA>1</x:GETDATA></x:REQUEST></vOKO:RequestContent></vOKO:Request>";
        private const string ServiceUrl = TestEnvironment.ServerUrl + "responser.ashx";

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port. The listener stops at once, so the
            // port can go to the SMTP server or be left with nothing listening, which makes a
            // connection to it fail.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs act with APPDATA pointing at a new folder whose vOKO\vOKO.xml holds settings (none: no file).</summary>
        private static void WithAppData(string settings, Action<string> act)
        {
            string appData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The vOKO folder is made even when there are no settings; only the file is left out,
            // which is the case Configuration.Create has to fill in.
            Directory.CreateDirectory(Path.Combine(appData, "vOKO"));
            // settings is raw inner XML placed inside the vOKOINI root, so a fragment with an
            // unclosed tag gives an unreadable file, as the third Configuration case uses.
            if (settings != null)
                File.WriteAllText(Path.Combine(appData, "vOKO", "vOKO.xml"), "<vOKO:vOKOINI xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\">" + settings + "</vOKO:vOKOINI>");
            // The finally clears APPDATA and deletes the folder even when act throws.
            Environment.SetEnvironmentVariable("APPDATA", appData);
            try { act(appData); }
            finally { Environment.SetEnvironmentVariable("APPDATA", null); Directory.Delete(appData, true); }
        }

        private static string Mail(int port, ref string input, ref string code, ref string text)
        {
            // The first address is the recipient and the second the sender, as the FromAddress and
            // ToAddresses checks show. The port argument is not passed on, so the SMTP address and
            // port reach ComunicateMail only through vOKO.xml.
            return new Com().ComunicateMail("urad@example.cz", "podatel@example.cz", "Podani RCH", ref input, null, "XSL", 0, null,
                "NO", 0, null, "NO", false, false, "N", null, null, null, ref code, ref text);
        }

        [Fact]
        public void ComunicateMailSendsTheCreatedDocumentThroughTheUsersSmtpServer()
        {
            int port = FreePort();
            using (SimpleSmtpServer smtp = SimpleSmtpServer.Start(port))
            {
                WithAppData("<vOKO:smtpAddress>127.0.0.1</vOKO:smtpAddress><vOKO:smtpPort>" + port + "</vOKO:smtpPort>", dir =>
                {
                    string input = Request, code = null, text = null;
                    string created = Mail(port, ref input, ref code, ref text);

                    Assert.Equal("0", code);
                    // input comes back replaced by the created document, the same string the call
                    // returns.
                    Assert.Equal(created, input);
                    Assert.Contains("TESTER-test/2009/RCH_GCC01A", created);
                    // The server takes the message on its own threads, so this waits up to 50 ×
                    // 100 ms = 5 s before checking that exactly one message arrived.
                    for (int i = 0; i < 50 && smtp.ReceivedEmailCount == 0; i++) System.Threading.Thread.Sleep(100);
                    SmtpMessage mail = Assert.Single(smtp.ReceivedEmail);
                    Assert.Equal("podatel@example.cz", mail.FromAddress.Address);
                    Assert.Equal("urad@example.cz", Assert.Single(mail.ToAddresses).Address);
                    Assert.Equal("Podani RCH", mail.Subject);
                    Assert.Contains("TESTER-test/2009/RCH_GCC01A", mail.MessageParts[0].BodyData);
                });
            }
        }

        [Fact]
        public void ComunicateMailReportsAnUnreachableSmtpServerAndAFailedCreation()
        {
            // A fresh free port with no server on it, so sending cannot connect.
            int port = FreePort();
            WithAppData("<vOKO:smtpAddress>127.0.0.1</vOKO:smtpAddress><vOKO:smtpPort>" + port + "</vOKO:smtpPort>", dir =>
            {
                string input = Request, code = null, text = null;
                Mail(port, ref input, ref code, ref text);
                Assert.Equal("XMail001", code);
                Assert.StartsWith("Dokument se nepodařilo odeslat e-mailem: ", text);
                // The text must carry a reason after the fixed prefix, not the prefix alone.
                Assert.NotEqual("Dokument se nepodařilo odeslat e-mailem: ", text);
                // The created document stays in input even though sending failed.
                Assert.Contains("TESTER-test/2009/RCH_GCC01A", input);

                // Unclosed XML makes creation fail, which reports X100001 instead of the mail
                // error; code is reused, so this checks the overwritten value.
                input = "<neni xml";
                Mail(port, ref input, ref code, ref text);
                Assert.Equal("X100001", code);
            });
        }

        [Fact]
        public void ConfigurationCreateMakesAMissingFileAndReadsTheSettings()
        {
            // Without settings there is no file: Create writes one, and the empty configuration
            // gives a null address and port 0.
            WithAppData(null, dir =>
            {
                IConfiguration empty = Configuration.Create();
                Assert.True(File.Exists(Path.Combine(dir, "vOKO", "vOKO.xml")));
                Assert.Null(empty.getSMTPaddress());
                Assert.Equal(0, empty.getSMTPport());
            });
            WithAppData("<vOKO:smtpAddress>smtp.example.cz</vOKO:smtpAddress><vOKO:smtpPort>2525</vOKO:smtpPort><vOKO:proxyAddress>proxy.example.cz</vOKO:proxyAddress><vOKO:proxyPort>3128</vOKO:proxyPort>", dir =>
            {
                IConfiguration conf = Configuration.Create();
                Assert.Equal("smtp.example.cz", conf.getSMTPaddress());
                Assert.Equal(2525, conf.getSMTPport());
                Assert.Equal("proxy.example.cz", conf.getProxyAddress());
                Assert.Equal(3128, conf.getProxyPort());
            });
            // a file that cannot be read keeps its settings for the user to mend
            WithAppData("<vOKO:smtpAddress>smtp.example.cz", dir =>
            {
                // before keeps the exact text, so the last check proves that Create neither
                // rewrote nor replaced the file.
                string file = Path.Combine(dir, "vOKO", "vOKO.xml"), before = File.ReadAllText(file);
                Assert.Null(Configuration.Create().getSMTPaddress());
                Assert.Equal(before, File.ReadAllText(file));
            });
        }

        [Fact]
        public void AdditionalParamsSetTheSettingsOfTheSameName()
        {
            string input = Request, code = null, text = null;
            // The stub VokoService writes the SOAPAction header it receives into vOKO:SOAPAction,
            // so finding urn:vOKO/TestAction in the answer shows that the soapaction parameter
            // reached that header.
            var additional = new Dictionary<string, string> { { "soapaction", "urn:vOKO/TestAction" } };
            string resp = new Com().Comunicate(ServiceUrl, ref input, null, null, "XSL", 0, null, null, null, null, "NO", 0, null, "NO", false, false, "N",
                null, null, null, false, additional, null, null, null, 0, ref code, ref text);
            Assert.Equal("0", code);
            Assert.Contains("urn:vOKO/TestAction", resp);

            var config = new CommunicateConfiguration();
            // TIMESTAMPURL and appendTimeStamp differ in case from TimeStampUrl and
            // AppendTimeStamp, so these checks pass only if names are matched regardless of case.
            // The "True" and "false" strings become bools.
            config.AdditionalParamsAsDictionary = new Dictionary<string, string> { { "TIMESTAMPURL", "http://tsa.example/" }, { "appendTimeStamp", "True" }, { "DoNotShowXmlTxt", "false" } };
            Assert.Equal("http://tsa.example/", config.AdditionalParams.TimeStampUrl);
            Assert.True(config.AppendTimeStamp);
            Assert.False(config.DoNotShowXmlTxt);
        }

        [Fact]
        public void DeprecatedComunicatePassesTheEnvelopeOn()
        {
            // The older overload takes every setting as a string and returns a Response, with ExC
            // "0" on success and resp holding the service's answer.
            Response resp = new Com().Comunicate(ServiceUrl, Request, null, "0", null, null, "SOA", "0", null, "NO", "false", "false", "N", null, null);
            Assert.Equal("0", resp.ExC);
            Assert.Contains("RCH_GCC01A", resp.resp);
        }

        [Fact]
        public void AConfigurationThatCannotBeFetchedGivesXConf001()
        {
            // A text that is not a URL cannot be fetched and gives XConf001, with the address in
            // ExT. ComunicateUni reports it inside the Response, while ComunicateS throws.
            Response resp = new Com().ComunicateUni("neni adresa", Request);
            Assert.Equal("XConf001", resp.ExC);
            Assert.StartsWith("Konfiguraci z adresy neni adresa se nepodařilo načíst", resp.ExT);

            // A document missing on the test server likewise gives XConf001, here carried by a
            // thrown ResponseException.
            var e = Assert.Throws<ResponseException>(() => new Com().ComunicateS(TestEnvironment.ServerUrl + "neexistuje.xml", Request));
            Assert.Equal("XConf001", e.ErrCode);
        }
    }
}
