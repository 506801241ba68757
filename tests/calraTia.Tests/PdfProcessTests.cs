/*
 * Runs the PDF process type end to end through Com.vytvorDotaz. In one path a form is rendered by
 * an XSLT supplied in AddFiles; in the other a supplied PDF gets a legal-force clause page
 * appended. Either way the result comes back as Base64 inside the response XML, and it is signed.
 * The helpers build the inputs: the stylesheet, the form, in-memory PDFs and request wrappers.
 * They also inspect the output: page text through the external pdftotext tool, and the signature
 * through iTextSharp, which must verify, cover the whole file and carry the test certificate.
 * Dialogs opened by the code under test are answered or closed through TestEnvironment.WhenShown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace calraTia.Tests
{
    /// <summary>ProcessType PDF: a form rendered through its XSLT, or a given PDF with the legal-force clause, signed.</summary>
    [Collection("env")]
    public class PdfProcessTests
    {
        /// <summary>
        /// The stylesheet reads jmeno and obec from the tns namespace "Documents" that Form uses.
        /// Its img points at logo.png, which resolves only if AddFiles has written the PNG under
        /// that name.
        /// </summary>
        private const string Xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:tns=\"Documents\">" +
            "<xsl:output method=\"html\" encoding=\"utf-8\"/><xsl:template match=\"/\"><html><body><h1>Žádost o dotaci</h1>" +
            "<p>Žadatel: <xsl:value-of select=\"//tns:jmeno\"/></p><table border=\"1\"><tr><td>Obec</td><td><xsl:value-of select=\"//tns:obec\"/></td></tr></table>" +
            "<img src=\"logo.png\"/></body></html></xsl:template></xsl:stylesheet>";
        /// <summary>
        /// AddFiles inserts this text into the File element unchanged, so it has to be Base64
        /// already.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGM4wcAARwzIHABXmgZBuV9YqwAAAABJRU5ErkJggg==";
        /// <summary>
        /// The empty eSPI:DocumentPDF element is where the response is expected to carry the
        /// generated File (see the XPath in the form test).
        /// </summary>
        private const string Form = "<eSPI:Request xmlns:eSPI=\"http://www.pds.eu/vOKO/v0200/eSPI\" xmlns:tns=\"Documents\"><tns:form><form_onload xmlns=\"Ual01-4\" typ=\"A\"/>" +
            "<tns:jmeno>Karel Zkouška</tns:jmeno><tns:obec kod=\"534005\">Čáslav</tns:obec></tns:form><eSPI:DocumentPDF/></eSPI:Request>";

        private static string AddFiles(string xslt)
        {
            // Declares the two files in the two naming styles. The first uses a full name
            // attribute; the second uses fileName plus fileExtension, which together make
            // logo.png. The XSLT is encoded from UTF-8 so its Czech characters survive.
            return "<AddFiles xmlns=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\"><File name=\"form.xslt\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes(xslt)) +
                "</File><File fileName=\"logo\" fileExtension=\"png\">" + Png + "</File></AddFiles>";
        }

        private static string Create(string input, string addFiles, Dictionary<string, string> additionalParams)
        {
            // Calls vytvorDotaz with process type PDF as the fifth argument and envelope "NO" as
            // the eighth. The XSLT is chosen by xsltType "Path" and the name "form.xslt", which
            // must match a File in addFiles. A non-zero code fails the assertion here. A
            // ResponseException propagates to the caller instead, and AFailingConversionIsReported
            // relies on that.
            string code = null, text = null;
            string resp = new Com().vytvorDotaz(ref input, addFiles, null, null, "PDF", 0, null, "NO", 0, null, "PDF", false, false, "N", null, null,
                null, null, additionalParams, "Path", "form.xslt", ref code, ref text);
            Assert.Equal("0", code);
            return resp;
        }

        private static byte[] Pdf(int pages)
        {
            // Builds an A4 PDF with one paragraph per page. NewPage is called only from the second
            // page on, because Open already starts the first; Pdf(2) therefore gives exactly two
            // pages. ToArray still works after Close has closed the MemoryStream.
            var doc = new Document(PageSize.A4);
            var ms = new MemoryStream();
            PdfWriter.GetInstance(doc, ms);
            doc.Open();
            for (int i = 1; i <= pages; i++)
            {
                if (i > 1) doc.NewPage();
                doc.Add(new Paragraph("Rozhodnuti, strana " + i));
            }
            doc.Close();
            return ms.ToArray();
        }

        /// <summary>A request with a given PDF, the legal-force clause's data and the signature's parameters.</summary>
        private static string GivenPdf(byte[] pdf, string visibleSignature)
        {
            // The dates, person, reason and place of signing are fixed here and asserted in the
            // clause test. visibleSignature is inserted raw, so an empty string sends no
            // visible-signature element.
            return "<tns:ReceiveSignedPdf xmlns:tns=\"Documents\"><tns:typ>AAA</tns:typ><tns:guid>aaa</tns:guid><tns:pdfInBase64>" + Convert.ToBase64String(pdf) +
                "</tns:pdfInBase64><tns:datumNabytiPM>14.5.2011</tns:datumNabytiPM><tns:datumVlozeniDolozky>15.6.2011</tns:datumVlozeniDolozky>" +
                "<tns:osoba>Ing. Karel Zkouška (kzk)</tns:osoba><tns:duvodPodpisu>Doložka právní moci</tns:duvodPodpisu><tns:mistoPodpisu>Praha</tns:mistoPodpisu>" +
                visibleSignature + "</tns:ReceiveSignedPdf>";
        }

        private static string PageText(byte[] pdf, int page)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            // Extracts a single page's text with the pdftotext command, which must be on the PATH.
            // The -f and -l options get the same page, and "-" sends the text to standard output,
            // which is read as UTF-8 so Czech letters compare correctly.
            var psi = new ProcessStartInfo("pdftotext", "-f " + page + " -l " + page + " -enc UTF-8 \"" + file + "\" -") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            using (Process p = Process.Start(psi))
            {
                // The output is read to the end before WaitForExit, because waiting first could
                // block once pdftotext fills the pipe buffer.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                File.Delete(file);
                return text;
            }
        }

        /// <summary>The document's only signature, checked to verify and to be made with the test certificate.</summary>
        private static PdfPkcs7 VerifiedSignature(PdfReader reader, out string name)
        {
            // Assert.Single fails unless there is exactly one signature field, so a second signing
            // pass would be caught here.
            name = Assert.Single(reader.AcroFields.GetSignatureNames());
            PdfPkcs7 pk = reader.AcroFields.VerifySignature(name);
            Assert.True(pk.Verify());
            // Fails if any revision follows the signed one, so the clause page must be in place
            // before signing.
            Assert.True(reader.AcroFields.SignatureCoversWholeDocument(name));
            Assert.Equal(TestEnvironment.Certificate.RawData, pk.SigningCertificate.GetEncoded());
            return pk;
        }

        [Fact]
        public void FormIsRenderedThroughTheAddedXsltSignedAndEmbedded()
        {
            var resp = new XmlDocument();
            var closer = TestEnvironment.WhenShown<System.Windows.Forms.Form>(f => f.Close());   // a failed conversion's message box
            string created = Create(Form, AddFiles(Xslt), null);
            closer.Abort();
            resp.LoadXml(created);
            var ns = new XmlNamespaceManager(resp.NameTable);
            ns.AddNamespace("eSPI", "http://www.pds.eu/vOKO/v0200/eSPI");
            // The generated PDF comes back as an eSPI:File element inside the DocumentPDF element
            // that Form sent empty.
            XmlElement file = (XmlElement)resp.SelectSingleNode("//eSPI:DocumentPDF/eSPI:File", ns);
            Assert.Equal("pdf", file.GetAttribute("fileExtension"));
            byte[] pdf = Convert.FromBase64String(file.InnerText);

            string text = PageText(pdf, 1);
            Assert.Contains("Žádost o dotaci", text);
            Assert.Contains("Žadatel: Karel Zkouška", text);
            Assert.Contains("Čáslav", text);
            var reader = new PdfReader(pdf);
            // An image XObject among page 1's resources shows that logo.png from AddFiles reached
            // the renderer. The null-conditional skips entries that are not streams.
            PdfDictionary xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            Assert.Contains(xobjects.Keys, k => PdfName.Image.Equals(xobjects.GetAsStream(k)?.GetAsName(PdfName.Subtype)));
            PdfPkcs7 pk = VerifiedSignature(reader, out string name);
            // The input gives no reason, so the signature carries this default reason.
            Assert.Equal("Podepsáno programem calraTia", pk.Reason);
            // The first value from GetFieldPositions is the page number, so the signature must be
            // on the last page.
            Assert.Equal(reader.NumberOfPages, (int)reader.AcroFields.GetFieldPositions(name)[0]);
        }

        /// <summary>
        /// The first row uses style 1 with its default size and asks the server's tsa path for a
        /// time stamp. The second row gives an explicit 120 x 40 size and no time stamp.
        /// </summary>
        [Theory]
        [InlineData("1", "", true)]
        [InlineData("0", "<tns:sizeX>120</tns:sizeX><tns:sizeY>40</tns:sizeY>", false)]
        public void GivenPdfGetsTheClausePageAndAVisibleSignatureOnTheAskedPage(string style, string size, bool timestamp)
        {
            string input = GivenPdf(Pdf(2), "<tns:visibleSignature><tns:style>" + style + "</tns:style><tns:pageNumber>0</tns:pageNumber>" +
                "<tns:coordX>100</tns:coordX><tns:coordY>200</tns:coordY>" + size + "</tns:visibleSignature>");
            // TimeStampUrl and AppendTimeStamp are passed as additional parameters. Passing null
            // leaves the signature without a time stamp, which is checked at the end.
            var additional = timestamp ? new Dictionary<string, string> { { "TimeStampUrl", TestEnvironment.ServerUrl + "tsa" }, { "AppendTimeStamp", "true" } } : null;
            var resp = new XmlDocument();
            resp.LoadXml(Create(input, null, additional));
            byte[] pdf = Convert.FromBase64String(resp.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText);

            var reader = new PdfReader(pdf);
            // The two-page input gains exactly one page, with the clause added as page 3.
            Assert.Equal(3, reader.NumberOfPages);
            string clause = PageText(pdf, 3);
            Assert.Contains("Toto rozhodnutí nabylo právní moci dne: 14.5.2011", clause);
            Assert.Contains("Vyznačení doložky právní moci provedl dne 15.6.2011: Ing. Karel Zkouška (kzk)", clause);
            PdfPkcs7 pk = VerifiedSignature(reader, out string name);
            Assert.Equal("Doložka právní moci", pk.Reason);
            Assert.Equal("Praha", pk.Location);
            // page 1 (pageNumber counts from 0), Y measured from the top; style 1 defaults to 160 x 70
            float w = style == "1" ? 160 : 120, h = style == "1" ? 70 : 40;
            // The rectangle is page, left, bottom, right, top, in points on an A4 page 842 points
            // high. For style 1 the bottom is 842 - 200 - 70 = 572, the top 642, and x runs from
            // 100 to 260. For the 120 x 40 row it is 602 to 642 and 100 to 220.
            Assert.Equal(new[] { 1, 100, 842 - 200 - h, 100 + w, 842 - 200 }, reader.AcroFields.GetFieldPositions(name));
            // The assertion ties TimeStampToken to the row's request: present when asked for,
            // absent otherwise.
            Assert.Equal(timestamp, pk.TimeStampToken != null);
        }

        [Fact]
        public void ConfirmationShowsTheUnsignedPdfPageByPageBeforePodepsat()
        {
            string page1 = null, total = null, page2 = null;
            System.Drawing.Image image1 = null, image2 = null;
            // Setting DoNotShowBeforeSign to 0 lets the confirmation window appear.
            // UseTestCertificate runs in finally whatever the outcome.
            DialogTests.Voko.SetValue("DoNotShowBeforeSign", "0");
            try
            {
                // The watchers are set before the call. The ShowBeforeSign handler registers the
                // SignaturePositionForm watcher, opens that form with pdfBtn, and only afterwards
                // confirms with OKBtn. This way the preview is read while signing waits.
                TestEnvironment.WhenShown<ShowBeforeSign>(sbs =>
                {
                    TestEnvironment.WhenShown<Gui.SignaturePositionForm>(f =>
                    {
                        // Values are copied into locals and checked after vytvorDotaz returns,
                        // outside the dialog callbacks.
                        page1 = DialogTests.C<TextBox>(f, "_PageNumBox").Text;
                        total = DialogTests.C<Label>(f, "_TotalPagesLabel").Text;
                        image1 = DialogTests.C<PictureBox>(f, "_PdfPicBox").Image;
                        DialogTests.Click(f, "_NextPageButton");
                        page2 = DialogTests.C<TextBox>(f, "_PageNumBox").Text;
                        image2 = DialogTests.C<PictureBox>(f, "_PdfPicBox").Image;
                        f.Close();
                    });
                    DialogTests.Click(sbs, "pdfBtn");
                    DialogTests.Click(sbs, "OKBtn");
                });
                string input = "<tns:ReceiveSignedPdf xmlns:tns=\"Documents\"><tns:pdfInBase64>" + Convert.ToBase64String(Pdf(2)) + "</tns:pdfInBase64></tns:ReceiveSignedPdf>";
                string code = null, text = null;
                // Unlike Create, this call passes true as the thirteenth argument. It gives no
                // XSLT or additional parameters, since the PDF is supplied.
                string resp = new Com().vytvorDotaz(ref input, null, null, null, "PDF", 0, null, "NO", 0, null, "PDF", false, true, "N", null, null,
                    null, null, null, null, null, ref code, ref text);

                Assert.Equal("1", page1);
                Assert.Equal("/ 2", total);
                Assert.NotNull(image1);
                Assert.Equal("2", page2);
                Assert.NotNull(image2);
                Assert.Throws<ArgumentException>(() => image1.Width);   // the first page's image is released
                Assert.Equal("0", code);
                var doc = new XmlDocument();
                doc.LoadXml(resp);
                // The confirmed document is still signed, and with the test certificate.
                VerifiedSignature(new PdfReader(Convert.FromBase64String(doc.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText)), out _);
            }
            finally { TestEnvironment.UseTestCertificate(); }
        }

        [Theory]
        [InlineData(false, "X920001")]
        [InlineData(true, "X920002")]
        public void AFailingConversionIsReported(bool givenPdf, string errCode)
        {
            // The given-PDF row sends bytes that are not a PDF, while the form row keeps Form and
            // fails in the stylesheet.
            string input = givenPdf ? GivenPdf(Encoding.ASCII.GetBytes("neni PDF"), "") : Form;
            TestEnvironment.WhenShown<System.Windows.Forms.Form>(f => f.Close()); // the error's message box
            // In XSLT 1.0, xsl:message with terminate="yes" aborts the transformation. Both rows
            // pass the broken stylesheet, and the two codes show which path failed.
            var e = Assert.Throws<ResponseException>(() => Create(input, AddFiles(Xslt.Replace("<h1>", "<xsl:message terminate=\"yes\">chyba</xsl:message><h1>")), null));
            Assert.Equal(errCode, e.ErrCode);
        }
    }
}
