/*
 * Turns a form's XML into PDF bytes, then signs that PDF and writes the result back into the same
 * XmlDocument. ConvertPdf and Sign both branch on whether a pdfInBase64 element exists in the
 * Documents namespace. Without one, the PDF is rendered from XSLT-produced HTML and later embedded
 * as a new File element under DocumentPDF. With one, the embedded Base64 PDF is used and replaced
 * in place by its signed form. Sign expects the bytes that ConvertPdf returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using EO.Pdf;
using System.Xml.Xsl;
using Pds.Crypto;



namespace calraTia
{
    class PdfConvertorEO
    {
        public PdfConvertorEO()
        {
        }

        /// <summary>
        /// funkce pro převod html stránky na pdf
        /// z Html stránky načte obsah Dokumentu
        /// a uloží kopii podepisovaného dokumentu pro případná advanced podpisy
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        public byte[] ConvertPdf(XmlDocument xmldoc, string xsltPath, string tempPath)
        {
            byte[] pdfContentBytes = null;

            //převod do pdf
            if (xmldoc.GetElementsByTagName("pdfInBase64", "Documents").Count < 1)
            {
                // The XSLT path gets an explicit backslash. The saved PDF path below adds no
                // separator between tempPath and PDF_FILENAME.
                string xsltONLOADpath = tempPath + @"\" + xsltPath;

                try
                {
                    // odstranení namespace "Documents" z nodu <form_onload>
                    // např.: <form_onload xmlns="Ual01-4">
                    string pdfContent;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Stripping default-namespace declarations lets the stylesheet match
                        // elements by plain names. Prefixed declarations such as xmlns:x stay,
                        // because the pattern needs '=' right after xmlns.
                        string nsPattern = " xmlns=\"[^\"]*\"";
                        var nsRegex = new System.Text.RegularExpressions.Regex(nsPattern);
                        string outerXML = nsRegex.Replace(xmldoc.OuterXml, "");
                        
                        XslCompiledTransform xslt = new XslCompiledTransform();
                        xslt.Load(xsltONLOADpath);
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, reparsing the stripped text fetches no external DTDs
                        // or entities.
                        xmlDoc.XmlResolver = null;
		                xmlDoc.Load(new StringReader(outerXML));
                        xslt.Transform(xmlDoc, null, ms);
                        
                        pdfContent = Encoding.UTF8.GetString(ms.ToArray());
                    }

                    using (MemoryStream outfile = new MemoryStream())
                    {
                        // Add the license file.
                        EO.Pdf.Runtime.AddLicense("EO_PDF_LICENSE_KEY");

                        // HtmlToPdf.Options is static, so this output area and base URL stay in
                        // effect for any later conversion in the process. BaseUrl lets relative
                        // links in the HTML resolve against tempPath.
                        HtmlToPdf.Options.OutputArea = new RectangleF(0.7f, 0.7f, 7.0f, 9.5f);
                        HtmlToPdf.Options.BaseUrl = tempPath;
                        HtmlToPdf.ConvertHtml(pdfContent, outfile);

                        // The bytes are returned and also saved as a copy, which overwrites any
                        // earlier file at that path.
                        pdfContentBytes = outfile.ToArray();
                        File.WriteAllBytes(tempPath + Constants.PDF_FILENAME, pdfContentBytes);
                    }
                }
                catch (ResponseException)
                {
                    // ResponseException passes through unchanged so its code survives. Any other
                    // error is shown to the user and wrapped under code X920001.
                    throw;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Nastala chyba při konverzi PDF: " + ex.Message);
                    throw new ResponseException("X920001", ex.Message);
                }
            }
            else
            {
                try
                {
                    string datumA = null;
                    string datumV = null;
                    string osoba = null;

                    // Each lookup has its own try, so a missing element leaves only that value
                    // null instead of aborting the branch.
                    try { datumA = xmldoc.GetElementsByTagName("datumNabytiPM", "Documents")[0].InnerText; }
                    catch { }
                    try { datumV = xmldoc.GetElementsByTagName("datumVlozeniDolozky", "Documents")[0].InnerText; }
                    catch { }
                    try { osoba = xmldoc.GetElementsByTagName("osoba", "Documents")[0].InnerText; }
                    catch { }

                    // The embedded PDF goes through AddDolozkaPravniMoci only when all three
                    // values are non-empty; for example, a missing osoba skips it. The result
                    // replaces the node text, so the caller's XmlDocument changes too.
                    if (!String.IsNullOrEmpty(datumA) && !String.IsNullOrEmpty(datumV) && !String.IsNullOrEmpty(osoba))
                    {
                        xmldoc.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText = PdfUtility.AddDolozkaPravniMoci(xmldoc.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText, datumA, datumV, osoba);
                    }

                    // Invalid Base64 throws FormatException here, which the catch below shows and
                    // wraps under X920002.
                    pdfContentBytes = Convert.FromBase64String(xmldoc.GetElementsByTagName("pdfInBase64", "Documents")[0].InnerText);
                    File.WriteAllBytes(tempPath + Constants.PDF_FILENAME, pdfContentBytes);
                }
                catch (ResponseException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Nastala chyba při provádění KZMU: " + ex.Message + "\n\n" + ex.StackTrace);
                    throw new ResponseException("X920002", ex.Message);
                }
            }
            return pdfContentBytes;
        }
               
        /// <summary>
        /// funkce pro podepsání dat v XML
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="pdfContent"></param>
        public void Sign(byte[] pdfContent, XmlDocument xmldoc, System.Security.Cryptography.X509Certificates.X509Certificate2 cert,
            bool useOwnTimestamp, bool appendTimestamp, string[,] timestamp, SigHashAlgorithm? signatureHashAlgorithm, SigHashAlgorithm? timestampHashAlgorithm)
        {
            // These defaults hold when the document has no duvodPodpisu or mistoPodpisu element.
            // _GetXmlParam overwrites them with the first match's text, even when that text is
            // empty.
            string reason = "Podepsáno programem calraTia";
            string location = null;
            _GetXmlParam(xmldoc, "duvodPodpisu", ref reason);
            _GetXmlParam(xmldoc, "mistoPodpisu", ref location);
            // The signature falls back to SHA-256, while the timestamp algorithm is passed on as
            // given, possibly null.
            var signerHashAlgorithm = signatureHashAlgorithm ?? SigHashAlgorithm.SHA256;

            if (xmldoc.GetElementsByTagName("pdfInBase64", "Documents").Count < 1)
            {
                // This branch signs the PDF that ConvertPdf rendered. useOwnTimestamp,
                // appendTimestamp and timestamp are not read here.
                var signer = new Pds.Crypto.PdfSigner(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, null);
                signer.HashAlgorithm = signerHashAlgorithm;
                signer.TimestampHashAlgorithm = timestampHashAlgorithm;
                signer.SetSignatureCertificate(cert);
                string noText = null;
                PdfUtility.IVisibleSignatureHandler visibleSigner = new PdfUtility.VisibleSignatureHandlerV1(-1, 20.0f, 10.0f, false, null, null, noText, null);
                signer.ModifySignatureAppearance = visibleSigner.VisibleSignature;
                MemoryStream input = new MemoryStream(pdfContent);
                // The capacity is only a sizing hint; the stream grows if the signed PDF is
                // larger.
                MemoryStream output = new MemoryStream(pdfContent.Length + 20000);
                signer.SignPdf(input, output, reason, location, false, Pds.Crypto.PdfSignatureSubFilter.ETSI_CADES_DETACHED);
                string embedFile = "<eSPI:File fileName=\"soubor\" fileExtension=\"pdf\">" + Convert.ToBase64String(output.ToArray()) + "</eSPI:File>";

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                nsmgr.AddNamespace("eSPI", "http://www.pds.eu/vOKO/v0200/eSPI");
                // InnerXml replaces all children of the first DocumentPDF node with the fragment.
                // The eSPI prefix inside it must be declared in scope at that node for the parse
                // to succeed.
                xmldoc.SelectSingleNode("//eSPI:DocumentPDF", nsmgr).InnerXml = embedFile;
            }
            else
            {
                string signedPdfBase64;

                // Old-style FORMULÁŘ:
                var pdfNode = xmldoc.GetElementsByTagName("pdfInBase64", "Documents")[0];
                // visible signature with default params
                var visibleSigner = _GetVisibleSignatureParams(xmldoc);

                // Both flags true signs with the caller's timestamp array. appendTimestamp alone
                // checks the timestamp URL first and uses the overload without an array.
                // appendTimestamp false signs without a timestamp whatever useOwnTimestamp says,
                // so (true, false) reaches the last branch.
                if (useOwnTimestamp && appendTimestamp)
                {
                    PdfUtility.SignPdf(pdfNode.InnerText, //data
                            out signedPdfBase64,
                            cert.GetSerialNumberString(), //certificateSerialNumber
                            reason, //reason
                            location, //location
                            timestamp, //timestamp
                            signerHashAlgorithm,
                            timestampHashAlgorithm,
                            visibleSigner); //visible signer parameters
                }
                else if (appendTimestamp)
                {
                    PdfUtility.CheckTsUrlAvailability();
                    PdfUtility.SignPdf(pdfNode.InnerText, //data
                                out signedPdfBase64,
                                cert.GetSerialNumberString(), //certificateSerialNumber
                                reason, //reason
                                location, //location
                                signerHashAlgorithm,
                                timestampHashAlgorithm,
                                visibleSigner); //visible signer parameters
                }
                else
                {

                    // A one-row, three-column array of nulls fills the timestamp slot.
                    string[,] noTimestamp = new string[1, 3];
                    PdfUtility.SignPdf(pdfNode.InnerText, //data
                                out signedPdfBase64,
                                cert.GetSerialNumberString(), //certificateSerialNumber
                                reason, //reason
                                location, //location
                                noTimestamp,
                                signerHashAlgorithm,
                                timestampHashAlgorithm,
                                visibleSigner); //visible signer parameters
                }
                // SignPdf gives no PDF when the user cancels a warning before signing.
                if (signedPdfBase64 == null) throw new ResponseException("X111111");
                pdfNode.InnerText = signedPdfBase64;
            }
        }


        /// <summary>
        /// Builds the handler from the first visibleSignature element whose style is 0, 1 or 2.
        /// Elements with any other style are skipped, and null comes back when none qualifies or
        /// none exists.
        /// </summary>
        private PdfUtility.IVisibleSignatureHandler _GetVisibleSignatureParams(XmlDocument xmldoc)
        {
            foreach (XmlNode vsNode in xmldoc.GetElementsByTagName("visibleSignature", "Documents"))
            {
                // Defaults for a missing parameter are style 1, page -1, position (0,0), no sizes,
                // no text replacement and the default image.
                int style = 1;
                int pageNumber = -1;
                float coordX = 0;
                float coordY = 0;
                float? sizeX = null;
                float? sizeY = null;
                PdfUtility.SignatureTextReplace orgTextReplace = null;
                bool useDefaultImage = true;
                byte[] SigImage = null;
                
                foreach (XmlNode paramNode in vsNode.ChildNodes)
                {
                    // Whitespace, comments and children from other namespaces are ignored.
                    if (paramNode.NodeType != XmlNodeType.Element || paramNode.NamespaceURI != "Documents") continue;
                    switch (paramNode.LocalName)
                    {
                        case "style":
                            int parsed;
                            if (Int32.TryParse(paramNode.InnerText, out parsed)) style = parsed;
                            break;
                        case "pageNumber":
                            if (Int32.TryParse(paramNode.InnerText, out parsed)) pageNumber = parsed;
                            break;
                        case "coordX":
                            // The invariant culture means "12.5" parses but "12,5" or "1e2" fail.
                            // On failure TryParse writes 0, so a bad coordinate resets to 0 rather
                            // than keeping an earlier value.
                            Single.TryParse(paramNode.InnerText,
                                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out coordX);
                            break;
                        case "coordY":
                            Single.TryParse(paramNode.InnerText,
                                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out coordY);
                            break;
                        case "sizeX":
                            Single size;
                            // Sizes change only on a successful parse; otherwise they stay null.
                            if (Single.TryParse(paramNode.InnerText,
                                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out size))
                                sizeX = size;
                            break;
                        case "sizeY":
                            if (Single.TryParse(paramNode.InnerText,
                                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out size))
                                sizeY = size;
                            break;
                        case "organizationTextReplace":
                            // Both attributes are required, and a later organizationTextReplace
                            // overwrites an earlier one.
                            XmlAttribute replaceFrom = paramNode.Attributes["from"];
                            XmlAttribute replaceTo = paramNode.Attributes["to"];
                            if (replaceFrom != null && replaceTo != null)
                            {
                                orgTextReplace = new PdfUtility.SignatureTextReplace(replaceFrom.InnerText, replaceTo.InnerText);
                            }
                            break;
                        case "backgroundImage":
                            // Any backgroundImage element turns the default image off, even when
                            // its text is empty or invalid Base64, which leaves SigImage null.
                            useDefaultImage = false;
                            string imageBase64 = paramNode.InnerText;
                            if (!String.IsNullOrEmpty(imageBase64))
                            {
                                try
                                {
                                    SigImage = System.Convert.FromBase64String(imageBase64);
                                }
                                catch { }
                            }
                            break;
                    }
                }
                // Style 0 maps to VisibleSignatureHandlerV1, and styles 1 and 2 pass style - 1 to
                // VisibleSignatureHandler, so style 2 passes 1. Returning here means later
                // visibleSignature elements are never read.
                switch (style)
                {
                    case 0:
                        return new PdfUtility.VisibleSignatureHandlerV1(pageNumber, coordX, coordY, true, sizeX, sizeY, null, SigImage);
                    case 1:
                    case 2:
                        return new PdfUtility.VisibleSignatureHandler(pageNumber, coordX, coordY, sizeX, sizeY, (style - 1), orgTextReplace, useDefaultImage, SigImage);
                }
            }
            return null;
        }

        private void _GetXmlParam(XmlDocument xmlDoc, string paramName, ref string paramValue)
        {
            // Only the first element with that name in the Documents namespace counts. With no
            // match, paramValue keeps what the caller passed in.
            foreach (XmlNode reasonNode in xmlDoc.GetElementsByTagName(paramName, "Documents"))
            {
                paramValue = reasonNode.InnerText;
                break;
            }
        }
    }
}
