/*
 * Drives Com's WinForms dialogs from inside tests. Before each Com call that shows a dialog,
 * TestEnvironment.WhenShown receives an action that fills the dialog's controls, found by name
 * with C, and presses its buttons with Click. An action on one dialog can register the handler for
 * the dialog it opens next, so the handlers nest. The dialogs' settings live under
 * HKEY_CURRENT_USER\Software\PDS\vOKO. Tests delete the identity keys they make both before and
 * after, and hand the certificate settings back to TestEnvironment.UseTestCertificate. Checks run
 * after the Com call returns, on values copied out of the dialogs.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace calraTia.Tests
{
    [Collection("env")]
    public class DialogTests
    {
        /// <summary>
        /// Find with true also searches nested containers. The cast throws if the control has
        /// another type, and [0] throws if no control has that name.
        /// </summary>
        internal static T C<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];
        internal static void Click(Form f, string name) => C<Button>(f, name).PerformClick();
        /// <summary>
        /// The SHA-1 thumbprint of the test certificate in hex; CertSelect's list items carry this
        /// string in Tag.
        /// </summary>
        private static string Hash => TestEnvironment.Certificate.GetCertHashString();
        /// <summary>
        /// CreateSubKey opens the key, or creates it when it is missing, on each use.
        /// </summary>
        internal static RegistryKey Voko => Registry.CurrentUser.CreateSubKey(@"Software\PDS\vOKO");

        /// <summary>Picks the test certificate in CertSelect (ticking "Zapamatovat certifikát" when offered) and presses OK.</summary>
        private static void PickTestCertificate(CertSelect cs)
        {
            // First throws when no item is tagged with the test certificate's hash, so a missing
            // certificate fails here.
            C<ListView>(cs, "CertList").Items.Cast<ListViewItem>().First(i => (string)i.Tag == Hash).Selected = true;
            C<CheckBox>(cs, "rememberChk").Checked = true;
            Click(cs, "OKBtn");
        }

        /// <summary>
        /// A method rather than a field, so every use gets its own configuration. ShowBeforeSign =
        /// true is what brings up the confirmation the later tests answer.
        /// </summary>
        private static CommunicateConfiguration SignedQuery() =>
            new CommunicateConfiguration { SrvInput = "<zadost xmlns=\"urn:test\"><hodnota>42</hodnota></zadost>", SecSign = SecSign.VOKO, Envelope = Envelope.SOA, ShowBeforeSign = true };

        [Fact]
        public void EditIdentityAddsEditsAndDeletesAnIdentity()
        {
            const string sys = "TestDialogy";
            // DeleteSubKeyTree with false does nothing when the key is missing, so the test starts
            // clean whether or not an earlier run left an identity behind.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PDS\vOKO\Identity\" + sys, false);
            string[] added = null;
            string editedAddress = null;
            // -1 and null remain if the Identita handler never runs, and the checks below then
            // fail.
            int left = -1;
            TestEnvironment.WhenShown<Identita>(id =>
            {
                ListView list = C<ListView>(id, "IdentittySel");
                TestEnvironment.WhenShown<CreateIdentity>(ci =>
                {
                    C<TextBox>(ci, "identValueBox").Text = "jnovak";
                    C<ComboBox>(ci, "identTypeBox").Text = "ldapCN";
                    C<TextBox>(ci, "addressADBox").Text = "adresa1";
                    // CertSelect's handler is registered before certBtn opens it, and the
                    // certificate it picks fills the certificate column checked below.
                    TestEnvironment.WhenShown<CertSelect>(PickTestCertificate);
                    Click(ci, "certBtn");
                    Click(ci, "OKBtn");
                });
                Click(id, "addIdent");
                // The row's columns come out as identity value, address, certificate description
                // and identity type, the order the checks expect.
                added = list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();

                list.Items[0].Selected = true;
                TestEnvironment.WhenShown<CreateIdentity>(ci => { C<TextBox>(ci, "addressADBox").Text = "adresa2"; Click(ci, "OKBtn"); });
                Click(id, "editBtn");
                editedAddress = list.Items[0].SubItems[1].Text;
                list.Items[0].Selected = true;

                // Identita asks with a MessageBox, whose form Mono lists among the open forms.
                TestEnvironment.WhenShown<Form>(mb => mb.DialogResult = DialogResult.Yes, mb => mb.Text == "Smazat identitu");
                // The predicate picks the box by its title, and setting DialogResult on the shown
                // modal form closes it with Yes.
                Click(id, "deleteBtn");
                left = list.Items.Count;
                // Storno closes Identita, which lets EditIdentity return.
                Click(id, "StornoBtn");
            });
            new Com().EditIdentity(sys);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PDS\vOKO\Identity\" + sys, false);

            Assert.Equal("jnovak", added[0]);
            Assert.Equal("adresa1", added[1]);
            Assert.StartsWith("Test Podepisovatel | test@example.cz", added[2]);
            Assert.Equal("ldapCN", added[3]);
            Assert.Equal("adresa2", editedAddress);
            Assert.Equal(0, left);
        }

        [Fact]
        public void AppendIaaWithNoStoredIdentityAsksForOneInCreateIdentity()
        {
            const string sys = "TestIAA";
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PDS\vOKO\Identity\" + sys, false);
            // With no identity stored for TestIAA, CreateQuery opens CreateIdentity. Only the
            // value and the address are filled in, and no certificate is chosen.
            TestEnvironment.WhenShown<CreateIdentity>(ci => { C<TextBox>(ci, "identValueBox").Text = "jnovak"; C<TextBox>(ci, "addressADBox").Text = "adresa1"; Click(ci, "OKBtn"); });
            Response r = new Com().CreateQuery(new CommunicateConfiguration { SrvInput = "<Request xmlns=\"urn:test\"><UIDkey/></Request>", AppendIAA = AppendIAA.SIMPLE, SystemID = sys, Envelope = Envelope.NO });

            Assert.Contains("userID=\"jnovak\"", r.resp);
            // The typed identity is stored in the registry under the system and the value, and
            // VokoRegistryIdentity reads its address back from there.
            Assert.Equal("adresa1", new VokoRegistryIdentity(sys, "jnovak").AddressAD);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PDS\vOKO\Identity\" + sys, false);
        }

        [Fact]
        public void GetPasswordOkKeysTheHashWithTheTypedPasswordEmptyGivesX130003StornoX111111()
        {
            // SHA512HASH signs with a key derived from the password that GetPassword asks for; the
            // same conf serves all three calls.
            var conf = new CommunicateConfiguration { SrvInput = "<zadost xmlns=\"urn:test\"/>", SecSign = SecSign.SHA512HASH, Envelope = Envelope.NO };
            TestEnvironment.WhenShown<GetPassword>(f => { C<TextBox>(f, "passwordBox").Text = "heslo"; Click(f, "OKBtn"); });
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(new Com().CreateQuery(conf).resp);
            var signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // Worked key: "heslo" as UTF-8, hashed by SHA-512 into 64 bytes, becomes 88 Base64
            // characters (22 groups of 4, the last padded with ==). Those 88 UTF-8 bytes are the
            // HMAC-SHA512 key.
            string hash = Convert.ToBase64String(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes("heslo")));
            Assert.True(signed.CheckSignature(new HMACSHA512(Encoding.UTF8.GetBytes(hash))));

            // Pressing OK with the box left empty is refused with X130003.
            TestEnvironment.WhenShown<GetPassword>(f => Click(f, "OKBtn"));
            Assert.Equal("X130003", Assert.Throws<ResponseException>(() => new Com().CreateQuery(conf)).ErrCode);

            TestEnvironment.WhenShown<GetPassword>(f => Click(f, "StornoBtn"));
            var e = Assert.Throws<ResponseException>(() => new Com().CreateQuery(conf));
            Assert.Equal("X111111", e.ErrCode);
        }

        [Fact]
        public void LoginDialogOnA401GivesTheAnswerAndStornoGivesX900010()
        {
            const string req = "<vOKO:Request xmlns:vOKO=\"http://www.pds.eu/vOKO/v0200\"><vOKO:RequestHeader><vOKO:RequestID>T-401</vOKO:RequestID></vOKO:RequestHeader></vOKO:Request>";
            // The stub Responser requires Basic credentials on paths under /auth/, by default user
            // and heslo, which the dialog below types in. The Func gives each Send a new
            // configuration.
            Func<SendConfiguration> conf = () => new SendConfiguration { SrvUrl = TestEnvironment.ServerUrl + "auth/responser.ashx", SrvInput = req, RegGUI = true };
            TestEnvironment.WhenShown<CredentialsDialog>(f => { C<TextBox>(f, "loginBox").Text = "user"; C<TextBox>(f, "passwordBox").Text = "heslo"; Click(f, "OKBtn"); });
            Response r = new Com().Send(conf());
            Assert.Equal("0", r.ExC);
            // After the 401, the login from the dialog is used and the request goes through, and
            // the stub echoes RequestID T-401.
            Assert.Contains("<vOKO:RequestID>T-401</vOKO:RequestID>", r.resp);

            TestEnvironment.WhenShown<CredentialsDialog>(f => Click(f, "StornoBtn"));
            // Storno on the login dialog is reported as X900010 in ExC, not as an exception.
            Assert.Equal("X900010", new Com().Send(conf()).ExC);
        }

        [Fact]
        public void ConfirmationPodepsatLetsCreateQuerySign()
        {
            // DoNotShowBeforeSign set to 0 lets the confirmation appear; the finally hands the
            // settings back to TestEnvironment.UseTestCertificate.
            Voko.SetValue("DoNotShowBeforeSign", "0");
            try
            {
                string signer = null, document = null;
                TestEnvironment.WhenShown<ShowBeforeSign>(f =>
                {
                    // signerBox shows the certificate description and docBox the query about to be
                    // signed.
                    signer = C<TextBox>(f, "signerBox").Text;
                    document = C<TextBox>(f, "docBox").Text;
                    Click(f, "OKBtn");
                });
                Response r = new Com().CreateQuery(SignedQuery());

                Assert.StartsWith("Test Podepisovatel | test@example.cz", signer);
                Assert.Contains("<hodnota>42</hodnota>", document);
                Assert.Equal("0", r.ExC);
                // OK lets signing go on, so the answer holds a Signature.
                Assert.Contains("Signature", r.resp);
            }
            finally { TestEnvironment.UseTestCertificate(); }
        }

        [Fact]
        public void JinyCertifikatAsksForTheCertificateAgainAndStornoGivesX111111()
        {
            Voko.SetValue("DoNotShowBeforeSign", "0");
            try
            {
                TestEnvironment.WhenShown<ShowBeforeSign>(first =>
                {
                    // Deleting certHash drops the remembered certificate, so rebuilding the query
                    // has to ask CertSelect again.
                    Voko.DeleteValue("certHash");
                    // Com builds the query again: CertSelect asks, then a new confirmation.
                    TestEnvironment.WhenShown<CertSelect>(PickTestCertificate);
                    // The predicate skips the first confirmation, so Storno goes only to the
                    // second ShowBeforeSign.
                    TestEnvironment.WhenShown<ShowBeforeSign>(second => Click(second, "StornoBtn"), f => f != first);
                    // RetryBtn on the first confirmation starts the rebuild that the handlers
                    // above answer.
                    Click(first, "RetryBtn");
                });
                // SignedQuery is called twice, so the configuration and the input string come from
                // separate but equal objects.
                Response r = new Com().Communicate(SignedQuery(), SignedQuery().SrvInput);

                Assert.Equal("X111111", r.ExC);
                // Ticking rememberChk in CertSelect stored the picked hash as certHash and
                // RememCertInfo as "true", even though signing was then cancelled.
                Assert.Equal(Hash, Voko.GetValue("certHash"));
                Assert.Equal("true", Voko.GetValue("RememCertInfo"));
            }
            finally { TestEnvironment.UseTestCertificate(); }
        }
    }
}
