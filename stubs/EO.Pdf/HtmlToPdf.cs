// Plain stand-in for the commercial EO.Pdf renderer. SKELETON: to be filled.
using System;
using System.Drawing;
using System.IO;

namespace EO.Pdf
{
    public static class Runtime
    {
        public static void AddLicense(string key) { throw new NotImplementedException(); }
    }

    public class HtmlToPdfOptions
    {
        public RectangleF OutputArea { get; set; }
        public string BaseUrl { get; set; }
    }

    public static class HtmlToPdf
    {
        public static HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();
        public static void ConvertHtml(string html, Stream output) { throw new NotImplementedException(); }
    }
}
