using System;
using System.Linq;
using System.Text;
using Pds.Crypto;
using System.Net;
using System.IO;
using System.Windows.Forms;

using iTextSharp.text;
using iTextSharp.text.pdf;



namespace calraTia
{
    /// <summary>
    /// Podpisování PDF dokumentů před odesláním na podatelnu.
    /// </summary>
    static class PdfSigner
    {
        /// <summary>
        /// Pole, které obsahuje seznam možných TS profilů (url, login, heslo).
        /// Server v první pokusu se hledá v tomto poli na 1. indexu, tak se to chová jako by to byla 0 pozice pokud k ni není override.
        /// </summary>
        static string[,] tsProfiles = new string[,]
            {
                {null, null, null},
                {"https://portal.timestamp.example/EPO/TsProxy/TspProxy.aspx", "login", "heslo"}, //nastavuje IT
            };

        /// <summary>
        /// Separátní objekt pro zjišťování dostupnosti TS serveru, tak aby se to pokud možno nezasekávalo na Timeoutech.
        /// </summary>
        static HttpServerAvailabilityTester tsAvailTester;

        /// <summary>
        /// Indikuje, že již v této instanci aplikace bylo varování o nedostupnosti TS serveru zobrazeno. Tak aby se stejné varování neukazovalo při všech dokumentech v jedné session.
        /// </summary>
        public static bool tsWarningDisplayed = false;

        /// <summary>
        /// Musíme zajistit, aby se spustilo testování dostupnosti URL při startu aplikace.
        /// </summary>
        public static void CheckTsUrlAvailability()
        {
            tsAvailTester = new HttpServerAvailabilityTester();
            // Starts at 1 so row 0, the all-null "no timestamp" row, is never probed; tester index
            // i-1 maps back to tsProfiles row i.
            for (int i = 1; i < tsProfiles.GetLength(0); i++)
                tsAvailTester.AddTSServerProfile(tsProfiles[i, 0], null, null, null);//HttpServerAvailabilityTester připočítává vždy k tomuto indexu +1, takže zde jsou již v poli jen TS profily
            // A GET against the timestamp proxy answers 405, so that code must count as reachable
            // or the server would always look down.
            tsAvailTester.AddAcceptedHttpCode(HttpStatusCode.MethodNotAllowed); //Kvůli TS serveru testujeme dostupnost pomocí GET a ten nám vrací 405, což je pro nás ale OK.
            tsAvailTester.Start();
        }

        /// <summary>
        /// Try to sign a PDF document.
        /// </summary>
        /// <param name="inputFileB64">Base64 encoded document that we want to sign.</param>
        /// <param name="outputFileB64">If everyting went well, contains base64 encoded signed document, otherwise Null.</param>
        /// <param name="serial">Serial number of the certificate that will be use for signing.</param>
        /// <returns></returns>
        static public bool SignPdf(string inputFileB64, out string outputFileB64, string serial, string reason)
        {
            return SignPdf(inputFileB64, out outputFileB64, serial, reason, null);
        }

        /// <summary>
        /// Try to sign a PDF document.
        /// </summary>
        /// <param name="inputFileB64">Base64 encoded document that we want to sign.</param>
        /// <param name="outputFileB64">If everyting went well, contains base64 encoded signed document, otherwise Null.</param>
        /// <param name="serial">Serial number of the certificate that will be use for signing.</param>
        /// <param name="profilesOverride">Seznam kompletně přepisující všechny nastavené TS profily.</param>
        /// <returns></returns>
        static public bool SignPdf(string inputFileB64, out string outputFileB64, string serial, string reason, string[,] profilesOverride)
        {
            byte[] inputFileByteArray = Convert.FromBase64String(inputFileB64);
            MemoryStream inputStream = new MemoryStream(inputFileByteArray);
            // Capacity is the input length plus 25000 bytes of headroom for the appended
            // signature, so the stream rarely needs to grow.
            MemoryStream outputStream = new MemoryStream((int)inputStream.Length + 25000);
            outputFileB64 = null;
            try
            {
                Pds.Crypto.PdfSigner signer;
                if (profilesOverride != null)//máme přepsaný profil, ignorujeme všechny nastavení časových razítek
                {
                    // Only row 0 of the override is used, and availability is not checked, so no
                    // warning is shown even if that server is down.
                    signer = new Pds.Crypto.PdfSigner(serial, profilesOverride[0, 0], profilesOverride[0,1], profilesOverride[0,2]);
                }
                else
                { 
                    int profileIndex;
                    // Waits up to 60000 ms for the background probe started by
                    // CheckTsUrlAvailability; that method must have run first or tsAvailTester is
                    // null here.
                    tsAvailTester.Finish(60000, out profileIndex);
                    // Finish reports the found profile counted from 0 over the testers list, which
                    // holds only rows 1 and up of tsProfiles. After the increment 0 means no
                    // server was reachable, and row 0 (all null) is used, so the signature carries
                    // no timestamp.
                    profileIndex++; //Máme-li nalezen URL server, pak musíme zvednout index o 1, abychom přeskákali [0, x, x], která je null v URL.
                    // The warning is shown once per application run; later documents are signed
                    // without a timestamp and without asking.
                    if (!tsWarningDisplayed && profileIndex == 0)
                    {
                        tsWarningDisplayed = true;
                        DialogResult result = MessageBox.Show("Nepodařilo se spojit se serverem pro generování časového razítka. Podepsané dokumenty nebudou opatřeny časovým razítkem." + Environment.NewLine + "Přejete-li si přesto podepsat, pokračujte stisknutím tlačítka OK.", "Pozor", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (result != DialogResult.OK)
                        {
                            MessageBox.Show("Operace byla stornována", "Storno", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                    }
                    signer = new Pds.Crypto.PdfSigner(serial, tsProfiles[profileIndex, 0], tsProfiles[profileIndex, 1], tsProfiles[profileIndex, 2]);
                }
                signer.HashAlgorithm = SigHashAlgorithm.SHA256;
                // Runs before signing; mustAppend is true when the document already has a
                // signature, so the new one goes into an incremental update.
                signer.PreSignAction = delegate(Pds.Crypto.PdfSigner sender, PdfReader reader, bool mustAppend)
                {
                    //existuje více než 1 pole a dokument je dle rfc 4062 pdfa1, změna konformit vyžaduje explicitní potvrzení
                    if (mustAppend && Pds.Crypto.PdfSigner.IsPDFA(reader))
                    {
                        DialogResult result = MessageBox.Show("Dokument je typu PDF/A1 a už je podepsaný. Dalším podepsáním porušíte konformitu dokumentu." + Environment.NewLine + "Přejete-li si přesto podepsat, pokračujte stisknutím tlačítka OK.", "Pozor", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (result != DialogResult.OK)
                            throw new SigningCancelledException();
                    }
                };


                try
                {
                    signer.SignPdf(inputStream, outputStream, reason, null, false, PdfSignatureSubFilter.ETSI_CADES_DETACHED);
                }
                catch (SigningCancelledException)
                {
                    return false;
                }
                // Set only on success; every false return leaves it null.
                outputFileB64 = Convert.ToBase64String(outputStream.ToArray());
                return true;
            }
            finally
            {
                inputStream.Close();
                outputStream.Close();
            }
        }
        /// <summary>
        /// Přidání nové HTML stránky s datem nabytí právní moci a datem vyznačení 
        /// </summary>
        /// <param name="b64"></param>
        /// <param name="dateeffectiveLawStatement"></param>
        /// <param name="dateMark"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static string AddHtml2Pdf(string b64, string dateeffectiveLawStatement, string dateMark, string userInfo)
        {
            byte[] inputFileByteArray = Convert.FromBase64String(b64);
            MemoryStream inputStream = new MemoryStream(inputFileByteArray);
            MemoryStream outputStream = new MemoryStream();

            PdfReader reader = new PdfReader(inputStream);
            // Append mode keeps the original bytes and existing signatures intact, and the new
            // page is added as an incremental update.
            PdfStamper stamper = new PdfStamper(reader, outputStream, '\0', true);

            // The new page copies the size and rotation of the last page so it matches the end of
            // the document.
            Rectangle pageSize = reader.GetPageSizeWithRotation(reader.NumberOfPages);

            // The text is laid out in a separate in-memory document and then imported as page 1 of
            // tmp_reader.
            Document tmp_document = new Document(pageSize);
            MemoryStream tmp_stream = new MemoryStream();
            PdfWriter tmp_writer = PdfWriter.GetInstance(tmp_document, tmp_stream);
            tmp_document.Open();
            tmp_document.NewPage();

            // Times-Roman with Cp1250 is a standard, non-embedded font, which is enough for Czech
            // diacritics in this encoding.
            BaseFont base_font = BaseFont.CreateFont("Times-Roman", "Cp1250", false);
            Font f = new Font(base_font, 12f, Font.NORMAL);
            Font bold = new Font(base_font, 12f, Font.BOLD);

            tmp_document.Add(new Paragraph(utf8cp1250("Toto rozhodnutí nabylo právní moci dne: " + dateeffectiveLawStatement), bold));

            Paragraph cs = new Paragraph();
            cs.Add(new Phrase(utf8cp1250("Vyznačení doložky právní moci provedl dne " + dateMark + ": " + userInfo), f));

            tmp_document.Add(cs);

            tmp_document.Close();
            PdfReader tmp_reader = new PdfReader(tmp_stream.ToArray());

            // One past the last page, so the note is added at the end.
            int page_nr = reader.NumberOfPages + 1;
            stamper.InsertPage(page_nr, pageSize);

            PdfContentByte cb_over = stamper.GetOverContent(page_nr);


            tmp_document.SetPageSize(pageSize);
            tmp_document.NewPage();
            PdfImportedPage page = stamper.GetImportedPage(tmp_reader, 1);
            // The imported page is unrotated, so this transform cancels the target page's rotation
            // and the text reads upright. Other rotation values add no content and leave the page
            // blank.
            switch (pageSize.Rotation)
            {
                case 0:
                    cb_over.AddTemplate(page, 1f, 0, 0, 1, 0, 0);
                    break;
                case 90:
                    cb_over.AddTemplate(page, 0, -1f, 1f, 0, 0, pageSize.Height);
                    break;
                case 180:
                    cb_over.AddTemplate(page, -1f, 0, 0, -1f, pageSize.Width, pageSize.Height);
                    break;
                case 270:
                    cb_over.AddTemplate(page, 0, 1f, -1f, 0, pageSize.Width, 0);
                    break;
            }
            stamper.Close();

            return Convert.ToBase64String(outputStream.ToArray());
        }

        private static string utf8cp1250(string text)
        {
            // Round-trips the text through code page 1250; characters that code page cannot hold
            // are replaced, so the result only contains what the font encoding can show.
            return Encoding.GetEncoding(1250).GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1250), Encoding.UTF8.GetBytes(text)));
        }

        private class SigningCancelledException : Exception
        {
            public SigningCancelledException() { }
        }
    }
}
