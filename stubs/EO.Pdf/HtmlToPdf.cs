// Plain stand-in for the commercial EO.Pdf HTML-to-PDF renderer (assembly EO.Pdf), which no
// registry serves. Only what calraTia's PdfConvertorEO calls is here; the layout is handed on to
// iTextSharp's HtmlWorker (iTextSharp.LGPLv2.Core). No licence key is valid, so every page carries
// the "unlicensed" line at its foot, as an unlicensed renderer's output does.
using System;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using System.util;

namespace EO.Pdf
{
    public static class Runtime
    {
        /// <summary>
        /// Takes the licence key. The stand-in knows no valid key, so the output stays unlicensed.
        /// </summary>
        public static void AddLicense(string key)
        {
        }
    }

    public class HtmlToPdfOptions
    {
        /// <summary>Text area of each page in inches (x, y from the top left, width, height).</summary>
        public RectangleF OutputArea { get; set; } = new RectangleF(1f, 1f, 6.5f, 9f);

        /// <summary>Folder against which relative image paths are resolved.</summary>
        public string BaseUrl { get; set; }
    }

    public static class HtmlToPdf
    {
        private const string UNLICENSED_TEXT = "EO.Pdf: unlicensed";
        private static readonly string[] UNICODE_FONTS = {
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf") };

        public static HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();

        /// <summary>
        /// Renders the HTML onto Letter pages (8.5 x 11 in) whose text area is Options.OutputArea
        /// and writes the PDF to output, which is left open.
        /// </summary>
        public static void ConvertHtml(string html, Stream output)
        {
            RectangleF area = Options.OutputArea;
            iTextSharp.text.Rectangle page = PageSize.Letter;
            Document doc = new Document(page,
                area.Left * 72f, page.Width - area.Right * 72f,
                area.Top * 72f, page.Height - area.Bottom * 72f);
            PdfWriter writer = PdfWriter.GetInstance(doc, output);
            writer.CloseStream = false;
            writer.PageEvent = new UnlicensedFooter();
            doc.Open();

            StyleSheet style = new StyleSheet();
            // HtmlWorker's own heading sizes are tiny; these are the usual browser sizes in points.
            string[] headingSizes = { "24", "18", "14", "12", "10", "8" };
            for (int i = 0; i < headingSizes.Length; i++)
            {
                style.LoadTagStyle("h" + (i + 1), "size", headingSizes[i]);
            }
            string font = Array.Find(UNICODE_FONTS, File.Exists);
            if (font != null)
            {
                // Identity-H with an embedded TrueType font keeps Czech diacritics.
                style.LoadTagStyle("body", "face", font);
                style.LoadTagStyle("body", "encoding", BaseFont.IDENTITY_H);
            }
            var props = new NullValueDictionary<string, object>();
            props["img_provider"] = new BaseUrlImageProvider(Options.BaseUrl);
            // a byte order mark before the markup is no text, as in a browser
            foreach (IElement element in HtmlWorker.ParseToList(new StringReader(html.TrimStart('\uFEFF')), style, props))
            {
                doc.Add(element);
            }
            // An empty HTML still gives one (blank) page.
            if (writer.PageNumber == 1) writer.PageEmpty = false;
            doc.Close();
        }

        private class UnlicensedFooter : PdfPageEventHelper
        {
            public override void OnEndPage(PdfWriter writer, Document document)
            {
                ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_CENTER,
                    new Phrase(UNLICENSED_TEXT, FontFactory.GetFont(FontFactory.HELVETICA, 8)),
                    (document.PageSize.Left + document.PageSize.Right) / 2, document.PageSize.Bottom + 18, 0);
            }
        }

        /// <summary>Loads images with relative paths from the BaseUrl folder.</summary>
        private class BaseUrlImageProvider : IImageProvider
        {
            private readonly string _BaseUrl;

            public BaseUrlImageProvider(string baseUrl)
            {
                _BaseUrl = baseUrl;
            }

            public iTextSharp.text.Image GetImage(string src, INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc)
            {
                if (string.IsNullOrEmpty(_BaseUrl) || src.Contains(":") || Path.IsPathRooted(src))
                {
                    return null; // HtmlWorker loads absolute sources itself
                }
                return iTextSharp.text.Image.GetInstance(File.ReadAllBytes(Path.Combine(_BaseUrl, src)));
            }
        }
    }
}
