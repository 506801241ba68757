/*
 * Signs base64-encoded PDFs with a CAdES detached signature, and can also append a page stating
 * the date a decision took legal effect. A static profile table holds the timestamp server
 * settings. CheckTsUrlAvailability starts probing those servers, and SignPdf later waits for the
 * result to choose a profile, so the probe must run first unless a profile override is passed.
 * SignPdf hands the chosen profile, the hash algorithms, a PDF/A confirmation callback and an
 * optional visible-signature handler to Pds.Crypto.PdfSigner. The handlers share
 * VisibleSignatureHandlerBase, which places the field rectangle and picks a free field name, then
 * lets a subclass fill in the text, image and render mode.
 */
extern alias PortableBC;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PortableBC::Org.BouncyCastle.Asn1;
using PortableBC::Org.BouncyCastle.Asn1.X509;
using Pds.Crypto;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;


namespace calraTia
{
    /// <summary>
    /// Holds shared static state (profile table, availability tester, warning flag), so every
    /// caller in the process sees the same timestamp server choice and the same once-only warning.
    /// </summary>
    static class PdfUtility
    {
        private const int TS_TIMEOUT_MILLISECONDS = 60 * 1000; // 1 minuta
        /// <summary>
        /// Rows are timestamp profiles and columns are URL, login and password; SignPdf indexes a
        /// row with the tester result shifted by one.
        /// </summary>
        private static string[,] tsProfiles;
        /// <summary>
        /// Created by CheckTsUrlAvailability and read by SignPdf; it stays null until
        /// CheckTsUrlAvailability has run, so the non-override signing path depends on that call
        /// order.
        /// </summary>
        private static HttpServerAvailabilityTester tsAvailTester;

        /// <summary>
        /// Once set, later signings with no reachable server proceed without the dialog and simply
        /// get the empty profile in row 0.
        /// </summary>
        public static bool tsWarningDisplayed = false;

        static PdfUtility()
        {
            // Two rows: row 0 is never filled, so it stays all-null and is the profile used when
            // no timestamp server answered; row 1 is the configured server.
            tsProfiles = new string[2, 3];
            tsProfiles[1, 0] = "https://tsa-proxy.example/EPO/TsProxy/TspProxy.aspx";
            VokoRegistry settings = new VokoRegistry();
            // Login and password are read once, when the class is first used, so later registry
            // changes are not seen until the process restarts.
            tsProfiles[1, 1] = settings.TsLogin;
            tsProfiles[1, 2] = settings.TsPassword;
        }

        /// <summary>
        /// Starts an availability probe over profile rows 1 onward; the result is collected later
        /// by Finish in SignPdf, which lets the probe overlap with the user's other work.
        /// </summary>
        public static void CheckTsUrlAvailability()
        {
            tsAvailTester = new HttpServerAvailabilityTester();
            // The loop starts at 1 so the null row 0 is never probed; tester index 0 therefore
            // corresponds to table row 1.
            for (int i = 1; i < tsProfiles.GetLength(0); i++)
            {
                tsAvailTester.AddTSServerProfile(tsProfiles[i, 0], null, null, null);
            }
            // A 405 reply counts as reachable, because a timestamp endpoint can reject the probe's
            // request method while still being online.
            tsAvailTester.AddAcceptedHttpCode(HttpStatusCode.MethodNotAllowed);
            tsAvailTester.Start();
        }

        /// <summary>
        /// Convenience overload that passes no profile override, so the timestamp profile always
        /// comes from the availability tester.
        /// </summary>
        public static bool SignPdf(string inputFileB64, out string outputFileB64, string serial,
                                   string reason, string location, SigHashAlgorithm signatureHashAlgorithm,
                                   SigHashAlgorithm? timestampHashAlgorithm, IVisibleSignatureHandler visibleSignature)
        {
            return SignPdf(inputFileB64, out outputFileB64, serial, reason, location, null,
                   signatureHashAlgorithm, timestampHashAlgorithm, visibleSignature);
        }

        /// <summary>
        /// metoda podepíše PDF a vrátí podepsaná data v base64
        /// </summary>
        /// <param name="inputFileB64">vstupní soubor v base64</param>
        /// <param name="outputFileB64">výstupní soubor v base64</param>
        /// <param name="serial">serial podpisového certifikátu</param>
        /// <param name="profilesOverride">přepíše profil pro Timestamp</param>
        /// <returns>true, pokud byl dokument podepsán</returns>
        public static bool SignPdf(string inputFileB64, out string outputFileB64, string serial, string reason,
                                   string location, string[,] profilesOverride, SigHashAlgorithm signatureHashAlgorithm,
                                   SigHashAlgorithm? timestampHashAlgorithm, IVisibleSignatureHandler visibleSignature)
        {
            byte[] fileb = Convert.FromBase64String(inputFileB64);
            MemoryStream input = new MemoryStream(fileb);
            // The extra 25000 bytes is only an initial capacity, leaving room for the signature
            // data; the stream still grows if the result is larger.
            MemoryStream output = new MemoryStream((int) input.Length + 25000);
            // Set before the try so that the out value is null on every path that returns false or
            // throws.
            outputFileB64 = null;
            try
            {
                Pds.Crypto.PdfSigner signer;
                if (profilesOverride != null)
                {
                    // Only row 0 of the override is used, and the availability tester is bypassed
                    // entirely, so CheckTsUrlAvailability is not required on this path.
                    signer = new Pds.Crypto.PdfSigner(serial, profilesOverride[0, 0], profilesOverride[0, 1], profilesOverride[0, 2]);
                }
                else
                {
                    int i;
                    // Blocks for up to one minute waiting for the probe; i is the index of the
                    // available server among the profiles added, and the dialog below treats a
                    // result that becomes 0 after the shift as no server reached.
                    tsAvailTester.Finish(TS_TIMEOUT_MILLISECONDS, out i);
                    // Shifts from tester numbering to table rows: tester 0 becomes row 1, while a
                    // result of -1 becomes row 0, the all-null profile, and the document is then
                    // signed without a timestamp.
                    i++; // 0 je null profil -> vynulovat
                    // The warning is asked once per process; after the user accepts it, later
                    // signings with no server skip straight to row 0.
                    if (!tsWarningDisplayed && i == 0)
                    {
                        tsWarningDisplayed = true;
                        DialogResult result = MessageBox.Show("Nepodařilo se spojit se serverem pro generování časového razítka. Podepsané dokumenty nebudou opatřeny časovým razítkem." + Environment.NewLine +
                                                              "Přejete-li si přesto podepsat, pokračujte stisknutím tlačítka OK.", "Pozor", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                        if (result != DialogResult.OK)
                        {
                            MessageBox.Show("Operace byla stornována", "Storno", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                    }
                    // With i == 0 the URL, login and password are all null.
                    signer = new Pds.Crypto.PdfSigner(serial, tsProfiles[i, 0], tsProfiles[i, 1], tsProfiles[i, 2]);
                }

                // nastavit hash alg. certifikátu a TSP serveru
                signer.HashAlgorithm = signatureHashAlgorithm;
                signer.TimestampHashAlgorithm = timestampHashAlgorithm;

                // nastavit callback pro kontrolu PDF/A1
                signer.PreSignAction = delegate(Pds.Crypto.PdfSigner sender, PdfReader reader, bool mustAppend) {
                    // The question is asked only for a PDF/A document that must be signed in
                    // append mode, which here means it already carries a signature.
                    if (mustAppend && Pds.Crypto.PdfSigner.IsPDFA(reader))
                    {
                        DialogResult result = MessageBox.Show("Dokument je typu PDF/A1 a už je podepsaný. Dalším podepsáním porušíte konformitu dokumentu." + Environment.NewLine +
                                                              "Přejete-li si přesto podepsat, pokračujte stisknutím tlačítka OK.", "Pozor", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                        if (result != DialogResult.OK)
                            throw new SigningCancelledException();
                    }
                };

                // nastavit callback pro řízení viditelnosti podpisu
                if (visibleSignature != null)
                {
                    // The handler's VisibleSignature method is passed as the callback, so field
                    // placement and rendering happen inside signer.SignPdf.
                    signer.ModifySignatureAppearance = visibleSignature.VisibleSignature;
                }

                // ETSI CAdES detached podpis
                try
                {
                    // Runs synchronously and writes the signed bytes into output before they are
                    // converted below.
                    signer.SignPdf(input, output, reason, location, false, PdfSignatureSubFilter.ETSI_CADES_DETACHED);
                }
                catch (SigningCancelledException)
                {
                    // A cancellation leaves outputFileB64 null; the finally block still closes
                    // both streams.
                    return false;
                }

                // convert
                outputFileB64 = Convert.ToBase64String(output.ToArray());

                return true;
            }
            finally
            {
                input.Close();
                output.Close();
            }
        }

        /// <summary>
        /// Turns a page index, position and size into the signature field rectangle on a real page,
        /// chooses a unique field name, and then delegates text, image and render settings to a
        /// subclass.
        /// </summary>
        public abstract class VisibleSignatureHandlerBase : IVisibleSignatureHandler
        {
            /// <summary>
            /// A negative value counts pages from the end (-1 is the last page); zero or a positive
            /// value is a zero-based page index.
            /// </summary>
            private readonly int _PageNumber = -1;
            private readonly float _CoordX, _CoordY;
            /// <summary>
            /// When true, _CoordY measures the distance from the top edge of the page down to the
            /// top of the field, not from the bottom edge.
            /// </summary>
            private readonly bool _CoordYFromTop;
            /// <summary>
            /// Subclasses use the field size to scale their background image to fit.
            /// </summary>
            protected readonly float _SizeX, _SizeY; // must be accessible for derived classes
            public VisibleSignatureHandlerBase(int pageNumber, float coordX, float coordY, bool coordYFromTop, float sizeX, float sizeY)
            {
                this._PageNumber = pageNumber;
                this._CoordX = coordX;
                this._CoordY = coordY;
                this._CoordYFromTop = coordYFromTop;
                this._SizeX = sizeX;
                this._SizeY = sizeY;
            }

            /// <summary>
            /// implementace zviditelnění podpisu (konkrétní - předáno subclasses) 
            /// </summary>
            protected abstract void SetSignatureAppearance(PdfSignatureAppearance sap, Pds.Crypto.PdfSigner.ModifySignatureAppearanceArgs parameters);

            /// <summary>
            /// Kód obsluhy události před zviditelněním podpisu.
            /// </summary>
            public void VisibleSignature(Pds.Crypto.PdfSigner sigSender, bool usingExistingSigField, PdfSignatureAppearance sap, Pds.Crypto.PdfSigner.ModifySignatureAppearanceArgs parameters)
            {
                // number of pages in document
                int numPages = parameters.PdfPageCount;
                // A document with no pages cannot be given a visible signature, so signing stops
                // with an exception.
                if (numPages < 1)
                {
                    throw new Exception("Dokument nemá žádné stránky.");
                }

                // properly set the page number
                int pageNo = _PageNumber < 0 ? numPages + 1 + _PageNumber : _PageNumber + 1;
                if (pageNo <= 0)
                {
                    // Negative indexes beyond the start are clamped; with 5 pages, -7 yields -1
                    // here and becomes page 1.
                    pageNo = 1;
                }
                if (pageNo > numPages)
                {
                    // Too large an index falls back to the last page; with 5 pages, index 9 gives
                    // 10 and is clamped to 5.
                    pageNo = numPages;
                }

                // properly set the Y coordinate
                float coordy;
                if (_CoordYFromTop)
                {
                    // if Y-coord is in the top, then compute Y-coord in the tradional PDF Y-coord. system
                    Rectangle pagesize = sap.Stamper.Reader.GetPageSizeWithRotation(pageNo);
                    // PDF measures Y upward from the bottom. With page height 842, _CoordY 20 and
                    // _SizeY 70 this gives 752, so the field spans 752 to 822 and its top sits 20
                    // points below the page top.
                    coordy = pagesize.Height - _CoordY - _SizeY;
                }
                else
                {
                    coordy = _CoordY;
                }

                // call itextsharp's SetVisibleSignature
                sap.SetVisibleSignature(new Rectangle(_CoordX, coordy, _CoordX + _SizeX, coordy + _SizeY), pageNo, GetAvailableFieldName(parameters.Reader));

                // let the subclass's function do the rest of job (rendering etc.)
                this.SetSignatureAppearance(sap, parameters);
            }

            /// <summary>
            /// Returns "calraTia-podpis" when no field with that prefix exists. Otherwise it
            /// returns the first free "calraTia-podpis-N" from N = 1, so repeated signing never
            /// reuses a field name.
            /// </summary>
            private static string GetAvailableFieldName(PdfReader reader)
            {
                // used alreay existing signatures
                IList<string> existingsigs = reader.AcroFields.GetSignatureNames();

                // build a dictionary from that list for faster processing (mainly for the "does it contain" test)
                Dictionary<string, object> has = new Dictionary<string, object>(existingsigs.Count);

                // add our already used sig names in it
                foreach (string item in existingsigs)
                {
                    // only consider the sigfield names that start with "calraTia-podpis"
                    if (item.StartsWith("calraTia-podpis"))
                    {
                        // The prefix test also matches the bare base name itself, so any existing
                        // field from this naming scheme switches the code to numbered names.
                        has.Add(item, null);
                    }
                }

                // does it contain already the base name "calraTia-podpis"? if not, use it
                int i = 0;
                if (has.Count > 0)
                {
                    // if it contains, then build one that doesn't
                    i = 1;
                    // The search takes the first gap: with "calraTia-podpis" and
                    // "calraTia-podpis-1" present it returns "-2", and with "calraTia-podpis-2"
                    // alone it returns "-1".
                    while (has.ContainsKey("calraTia-podpis-" + i))
                    {
                        i++;
                    }
                }
                if (i != 0)
                {
                    return "calraTia-podpis-" + i;
                }
                else
                {
                    return "calraTia-podpis";
                }
            }
        }

        /// <summary>
        /// Builds a red text block with the subject, serial, issuer, library version and UTC
        /// signing time, plus an optional line with a document link, and can add a background
        /// image.
        /// </summary>
        public class VisibleSignatureHandlerV1 : VisibleSignatureHandlerBase
        {
            /// <summary>
            /// The default field size is 150 by 50 points, used when the caller passes null for
            /// sizeX or sizeY.
            /// </summary>
            private const float DEFAULT_SIG_FIELD_SIZE_X = 150;
            private const float DEFAULT_SIG_FIELD_SIZE_Y = 50;

            private readonly String _GuidUrl;
            private readonly byte[] _BackgroundImage = null;

            /// <summary>
            /// Y is measured from the top or the bottom depending on coordYFromTop; each null size
            /// falls back to its own default separately.
            /// </summary>
            public VisibleSignatureHandlerV1(int pageNumber, float coordX, float coordY, bool coordYFromTop, float? sizeX, float? sizeY, string guidUrl, byte[] backgroundImage)
                : base(pageNumber, coordX, coordY, coordYFromTop, sizeX ?? DEFAULT_SIG_FIELD_SIZE_X, sizeY ?? DEFAULT_SIG_FIELD_SIZE_Y)
            {
                _GuidUrl = guidUrl;
                _BackgroundImage = backgroundImage;
            }

            protected override void SetSignatureAppearance(PdfSignatureAppearance sap, Pds.Crypto.PdfSigner.ModifySignatureAppearanceArgs parameters)
            {
                string text = "Digitálně podepsal: " + parameters.Certificate.Subject;
                text += "\r\nČíslo certifikátu: " + parameters.Certificate.GetSerialNumberString();
                text += "\r\nVystavitel certifikátu: " + parameters.Certificate.Issuer;
                text += "\r\nPDS - calraTia verze: " + Com.ComLibVersion;
                // The UTC time is printed in the current culture's default format, so its look
                // depends on the machine's settings.
                text += "\r\nČasová značka: " + parameters.SignDate.ToUniversalTime().ToString();
                text += "\r\n______________________________________________________________";
                // The link line is added only for a non-empty URL.
                if (!String.IsNullOrEmpty(_GuidUrl))
                {
                    text += "\r\nTento Dokument je k dispozici také na adrese: " + _GuidUrl;
                }

                sap.Acro6Layers = true;
                if (_BackgroundImage != null)
                {
                    sap.Image = iTextSharp.text.Image.GetInstance(_BackgroundImage);
                    // The smaller ratio keeps the aspect ratio while fitting the field: an image
                    // of 300 by 100 in a 150 by 50 field gets scale 0.5.
                    sap.ImageScale = Math.Min(_SizeY / sap.Image.Height, _SizeX / sap.Image.Width);
                }
                sap.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                // The font directories must be registered before FontFactory can find Arial by
                // name.
                Pds.Crypto.PdfSigner.RegisterFontDirectoriesOnce();
                sap.Layer2Font = FontFactory.GetFont("Arial", BaseFont.IDENTITY_H);
                sap.Layer2Font.Color = iTextSharp.text.BaseColor.Red;
                sap.Layer2Text = text;
            }
        }

        /// <summary>
        /// Builds a black text block with the person, organization, serial, issuer common name and
        /// local signing time, plus reason and location when given; the render mode comes from the
        /// caller's style number.
        /// </summary>
        public class VisibleSignatureHandler : VisibleSignatureHandlerBase
        {
            /// <summary>
            /// The default field size is 160 by 70 points; the Y coordinate is always measured from
            /// the top edge, because true is passed to the base class.
            /// </summary>
            private const float DEFAULT_SIG_FIELD_SIZE_X = 160;
            private const float DEFAULT_SIG_FIELD_SIZE_Y = 70;

            private readonly int _Style;
            private readonly byte[] _BackgroundImage = null;
            private readonly SignatureTextReplace _TextReplace;

            /// <summary>
            /// Souřadnice Y se počítá od horního okraje stránky (jako u stylu 0). Výchozí obrázek se nedodává,
            /// takže useDefaultImage bez obrázku znamená podpis bez obrázku.
            /// </summary>
            public VisibleSignatureHandler(int pageNumber, float coordX, float coordY, float? sizeX, float? sizeY, int style, SignatureTextReplace textReplace, bool useDefaultImage, byte[] backgroundImage)
                : base(pageNumber, coordX, coordY, true, sizeX ?? DEFAULT_SIG_FIELD_SIZE_X, sizeY ?? DEFAULT_SIG_FIELD_SIZE_Y)
            {
                _Style = style;
                _TextReplace = textReplace;
                _BackgroundImage = backgroundImage;
            }

            /// <summary>
            /// Nastaví budoucí vzhled a text podepisu - implementovaná metoda
            /// </summary>
            protected override void SetSignatureAppearance(PdfSignatureAppearance sap, Pds.Crypto.PdfSigner.ModifySignatureAppearanceArgs parameters)
            {
                string text = "Dokument je opatřen elektronickým podpisem.";
                // Only the first CN of the subject is shown, or "---" when the subject has no CN.
                text += "\r\nOsoba: " + GetCertCN(parameters.Certificate.Subject);
                string organization = GetCertO(parameters.Certificate.Subject);
                if (_TextReplace != null)
                    organization = organization.Replace(_TextReplace.From, _TextReplace.To);
                text += "\r\nOrganizace: " + organization;
                text += "\r\nČíslo certifikátu: " + parameters.Certificate.GetSerialNumberString();
                text += "\r\nVystavitel certifikátu: " + GetCertCN(parameters.Certificate.Issuer);
                // The format shows day and month without leading zeros, a 24-hour time and the UTC
                // offset of the local time.
                text += "\r\nDatum a čas: " + parameters.SignDate.ToString("d.M.yyyy HH:mm:sszzz");
                // Reason and location lines are omitted when null or empty, so the text block can
                // have five to eight lines.
                if (!string.IsNullOrEmpty(parameters.Reason))
                {
                    text += "\r\nDůvod: " + parameters.Reason;
                }
                if (!string.IsNullOrEmpty(parameters.Location))
                {
                    text += "\r\nMísto: " + parameters.Location;
                }

                sap.Acro6Layers = true;
                if (_BackgroundImage != null)
                {
                    sap.Image = iTextSharp.text.Image.GetInstance(_BackgroundImage);
                    sap.ImageScale = Math.Min(_SizeY / sap.Image.Height, _SizeX / sap.Image.Width);
                }
                // The style integer is cast straight to the iTextSharp render enum, so its meaning
                // follows that enum's numbering.
                sap.Render = (PdfSignatureAppearance.SignatureRender)_Style;
                Pds.Crypto.PdfSigner.RegisterFontDirectoriesOnce();
                sap.Layer2Font = FontFactory.GetFont("Arial", BaseFont.IDENTITY_H);
                sap.Layer2Font.Color = iTextSharp.text.BaseColor.Black;
                sap.Layer2Text = text;
            }

            private static string GetCertCN(string strDn)
            {
                // Parsing uses the lenient lookup below, so unknown attribute keywords in the DN
                // resolve to an identifier instead of being left unmapped.
                X509Name X500Name = _ParseX509Name(strDn); 

                IList list = X500Name.GetValueList(X509Name.CN);

                if (list.Count > 0)
                {
                    return list[0].ToString();
                }
                return "---";
            }

            private static string GetCertO(string strDn)
            {
                X509Name X500Name = _ParseX509Name(strDn);

                IList list = X500Name.GetValueList(X509Name.O);

                if (list.Count > 0)
                {
                    return list[0].ToString();
                }
                return "---";
            }

            /// <summary>
            /// Wraps BouncyCastle's default keyword-to-OID lookup and supports only reading through
            /// the indexer; every other member throws, so it is fit only for passing to X509Name as
            /// a lookup table.
            /// </summary>
            private class NoErrorX509NameLookup : IDictionary
            {
                private readonly IDictionary _innerDic = X509Name.DefaultLookup;
                /// <summary>
                /// A fixed OID returned for any keyword the default lookup does not know.
                /// </summary>
                private readonly DerObjectIdentifier _defaultOID = new DerObjectIdentifier("1.3.6.1.4.1.47988.99.99.99.99");

                #region IDictionary interface implementation
                public void Add(object key, object value)
                {
                    throw new NotImplementedException();
                }

                public void Clear()
                {
                    throw new NotImplementedException();
                }

                public bool Contains(object key)
                {
                    throw new NotImplementedException();
                }

                public IDictionaryEnumerator GetEnumerator()
                {
                    throw new NotImplementedException();
                }

                public bool IsFixedSize
                {
                    get { throw new NotImplementedException(); }
                }

                public bool IsReadOnly
                {
                    get { throw new NotImplementedException(); }
                }

                public ICollection Keys
                {
                    get { throw new NotImplementedException(); }
                }

                public void Remove(object key)
                {
                    throw new NotImplementedException();
                }

                public ICollection Values
                {
                    get { throw new NotImplementedException(); }
                }
                #endregion

                public object this[object key]
                {
                    get
                    {
                        // A key missing from the default lookup gives null, which is replaced by
                        // the fixed OID.
                        object val = _innerDic[key];
                        if (val == null)
                            val = _defaultOID;
                        return val;
                    }
                    set
                    {
                        throw new NotImplementedException();
                    }
                }

                #region ICollection interface implementation
                public void CopyTo(Array array, int index)
                {
                    throw new NotImplementedException();
                }

                public int Count
                {
                    get { throw new NotImplementedException(); }
                }

                public bool IsSynchronized
                {
                    get { throw new NotImplementedException(); }
                }

                public object SyncRoot
                {
                    get { throw new NotImplementedException(); }
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    throw new NotImplementedException();
                }
                #endregion
            }

            /// <summary>
            /// One shared instance is enough because the wrapper holds no state that changes after
            /// construction.
            /// </summary>
            private static readonly IDictionary _modifiedLookup = new NoErrorX509NameLookup();

            private static X509Name _ParseX509Name(string name)
            {
                var converter = new X509DefaultEntryConverter();
                // Passes the default reverse setting and the default entry converter, so only the
                // keyword lookup differs from a plain X509Name parse.
                return new X509Name(
                    X509Name.DefaultReverse,
                    _modifiedLookup,
                    name,
                    converter
                    );
            }

        }

        /// <summary>
        /// The pair of strings used to rewrite the organization name in the visible signature text.
        /// </summary>
        public class SignatureTextReplace
        {
            public readonly string From;
            public readonly string To;

            public SignatureTextReplace(string from, string to)
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// The callback contract that SignPdf hooks into PdfSigner.ModifySignatureAppearance.
        /// </summary>
        public interface IVisibleSignatureHandler
        {
            void VisibleSignature(Pds.Crypto.PdfSigner sigSender, bool usingExistingSigField, PdfSignatureAppearance sap, Pds.Crypto.PdfSigner.ModifySignatureAppearanceArgs parameters);
        }

        /// <summary>
        /// Private marker type: the PDF/A dialog throws it and SignPdf catches it to report a
        /// cancelled signing as false.
        /// </summary>
        private class SigningCancelledException : Exception
        {
        }

        /// <summary>
        /// dolozka pravni moci
        /// </summary>
        /// <param name="b64">PDF v base64</param>
        /// <param name="dateeffectiveLawStatement">datum PM</param>
        /// <param name="dateMark">datum vyznačení</param>
        /// <param name="userInfo">uzivatel ve formatu "jmeno (login)"</param>
        /// <returns>PDF s dolozkou PM v base64</returns>
        public static string AddDolozkaPravniMoci(string b64, string dateeffectiveLawStatement, string dateMark, string userInfo)
        {
            var bytes = Convert.FromBase64String(b64);

            MemoryStream input = new MemoryStream(bytes);
            MemoryStream output = new MemoryStream();

            PdfReader reader = new PdfReader(input);
            // Append mode writes the new page as an incremental update after the original bytes,
            // which keeps earlier signatures in the file intact.
            PdfStamper stamper = new PdfStamper(reader, output, '\0', true);

            // The new page copies the size and rotation of the current last page.
            Rectangle pagesize = reader.GetPageSizeWithRotation(reader.NumberOfPages);
            Document documentToAdd = new Document(pagesize);
            MemoryStream outgoingMsPdf = new MemoryStream();
            // The clause text is laid out in a separate one-page in-memory PDF, which is then
            // imported onto the stamped page below.
            PdfWriter.GetInstance(documentToAdd, outgoingMsPdf);

            documentToAdd.Open();
            documentToAdd.NewPage();

             // nastavení fontu
            BaseFont bf = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1250, BaseFont.NOT_EMBEDDED);
            // Times Roman with the CP1250 encoding and no embedding, to match the text prepared by
            // utf8cp1250.
            iTextSharp.text.Font normalFont = new iTextSharp.text.Font(bf, 12, iTextSharp.text.Font.NORMAL);
            iTextSharp.text.Font boldFont = new iTextSharp.text.Font(bf, 12, iTextSharp.text.Font.BOLD);

              
            // přidání textu 
            documentToAdd.Add(new Paragraph(utf8cp1250("Toto rozhodnutí nabylo právní moci dne: " + dateeffectiveLawStatement), boldFont));

            Paragraph paragraph = new Paragraph();
            paragraph.Add(new Phrase(utf8cp1250("Vyznačení doložky právní moci provedl dne " + dateMark + ": " + userInfo), normalFont));
            documentToAdd.Add(paragraph);
            documentToAdd.Close();

            // Re-reads the finished one-page PDF so its first page can be imported into the
            // stamper.
            PdfReader readerWithStampedPage = new PdfReader(outgoingMsPdf.ToArray());

            // The position after the current last page, so the clause becomes the document's final
            // page.
            int documentToAddPageNumber = reader.NumberOfPages + 1;
            stamper.InsertPage(documentToAddPageNumber, pagesize);
            PdfContentByte contentin = stamper.GetOverContent(documentToAddPageNumber);

            // přidat poslední list s doložkou PM 
            documentToAdd.SetPageSize(pagesize);
            documentToAdd.NewPage();
            PdfImportedPage importedPage = stamper.GetImportedPage(readerWithStampedPage, 1);

            // The matrix rotates the imported page to match the page's rotation so the text
            // displays upright; any other rotation value leaves the new page empty.
            switch (pagesize.Rotation)
            {
                case 0:
                    contentin.AddTemplate(importedPage, 1, 0, 0, 1, 0, 0);
                    break;
                case 90:
                    contentin.AddTemplate(importedPage, 0, -1, 1, 0, 0, pagesize.Height);
                    break;
                case 180:
                    contentin.AddTemplate(importedPage, -1, 0, 0, -1, pagesize.Width, pagesize.Height);
                    break;
                case 270:
                    contentin.AddTemplate(importedPage, 0, 1, -1, 0, pagesize.Width, 0);
                    break;
            }

            // Closing the stamper is what writes the appended revision into output, so output is
            // read only after it.
            stamper.Close();
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>
        /// konverze textu s diakritikou na cp1250
        /// </summary>
        /// <param name="text">text s diakritikou v kódování utf-8</param>
        /// <returns>text s diakritikou v kódování cp1250</returns>
        private static string utf8cp1250(string text)
        {
            // Round-trips the text through code page 1250: characters it can encode come back
            // unchanged, and the rest are replaced by that encoding's fallback character.
            return Encoding.GetEncoding(1250).GetString
                (Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1250), Encoding.UTF8.GetBytes(text)));
        }
    }
}
