/*
 * Builds a request from the XML in the configuration, optionally enriches and wraps it, and signs
 * either the XML or a PDF rendering of it. The constructor parses Conf.SrvInput into the shared
 * _XmlDoc. CreateQuery then runs a fixed sequence on that one document: add app info and identity,
 * strip prolog nodes, wrap in an envelope, save added files, convert to PDF, show a confirmation
 * dialog, and sign. The temp directory, signing certificate, payload namespace and chosen identity
 * are each resolved lazily on first use and cached on the instance. Failures reach the caller as
 * ResponseException carrying an error code; a retry request from the dialog arrives as
 * RepeatResponseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Pds.Crypto;
using Pds.Crypto.SoapSec;

namespace calraTia
{
    /// <summary>
    /// podepíše a vyrobí požadavek
    /// </summary>
    class QueryCreator
    {

        public CommunicateConfiguration Conf;
        /// <summary>
        /// Registry wrapper that every certificate, identity and timestamp-credential lookup in
        /// this class reads from and writes to.
        /// </summary>
        private VokoRegistry _VokoRegistry = new VokoRegistry();
        private XmlDocument _XmlDoc;

        /// <summary>
        /// True only for the five SecSign values listed in the constructor. It gates the
        /// confirmation dialog, signing inside a SOW envelope and the certificate attributes added
        /// to UIDkey.
        /// </summary>
        private bool _SecSignBool;
        /// <summary>
        /// Set when AppendIAA has a non-default value; CreateQuery then adds app info and identity
        /// data before anything else runs.
        /// </summary>
        private bool _AppendIAA;

        /// <summary>
        /// Identity cache filled by _GetIdentity; _GetIdentityInfo reads it after _AppendIdentity
        /// has run.
        /// </summary>
        private VokoRegistryIdentity _Identity;

        private string _TempPath;

        /// <summary>
        /// Backing field for _Cert. _AppendIdentity may replace it, so the identity's certificate
        /// wins over the registry choice.
        /// </summary>
        private X509Certificate2 __Cert;
        /// <summary>
        /// Backing field for _VokoNamespace. It is cached only while non-empty.
        /// </summary>
        private string __VokoNamespace;

        public string TempPath
        {
            // Created once per instance and reused for added files, the PDF, the XSL path and
            // cleanup. Each candidate base path in Constants.TEMP_PATHS gets a new GUID subfolder,
            // and the first candidate where CreateDirectory succeeds is kept. A failing candidate
            // is skipped. If none succeeds, X900002 is thrown with the last attempted path.
            get
            {
                if (_TempPath == null)
                {
                    bool tmpcreated = false; //obsahuje příznak, jestli se vytvoření temp diru podařilo
                    foreach (string tp in Constants.TEMP_PATHS)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(tp)) _TempPath = tp + @"\" + Guid.NewGuid().ToString();
                            Directory.CreateDirectory(_TempPath);
                            tmpcreated = true;
                            break;
                        }
                        catch { }
                    }
                    if (!tmpcreated) throw new ResponseException("X900002", _TempPath);
                }
                return _TempPath;
            }
        }

        public string PdfFileName
        {
            get
            {
                // Plain concatenation of the temp path and the constant; no separator is added
                // here.
                return TempPath + Constants.PDF_FILENAME;
            }
        }

        //cache certifikátu, načte certifikát jen jednou
        private X509Certificate2 _Cert
        {
            get
            {
                // Resolved once; later reads return the cached certificate until _AppendIdentity
                // assigns another.
                if (__Cert == null)
                {
                    string certHashStr = null;
                    string RememCertInfo = _VokoRegistry.RememCertInfo; // true/false - pokud je certifikát v registrech, False zeptá se
                    // "true" reuses the stored hash and opens the selection dialog only when that
                    // hash is blank. "tmptrue" reuses the stored hash for this one resolution and
                    // then sets the flag back to "false", so the next instance asks again. Any
                    // other value always opens the dialog.
                    if (RememCertInfo.ToLower() == "true")
                    {
                        certHashStr = _VokoRegistry.CertHash;
                        if ((certHashStr == null) || (certHashStr.Trim() == ""))
                        {
                            certHashStr = _SetRegistryCert(certHashStr, RememCertInfo);
                        }
                    }
                    else if (RememCertInfo.ToLower() == "tmptrue")
                    {
                        certHashStr = _VokoRegistry.CertHash;
                        if ((certHashStr == null) || (certHashStr.Trim() == ""))
                        {
                            certHashStr = _SetRegistryCert(certHashStr, RememCertInfo);
                        }
                        else
                        {
                            //reset
                            _VokoRegistry.RememCertInfo = "false";
                        }
                    }
                    else
                        certHashStr = _SetRegistryCert(certHashStr, RememCertInfo);

                    // A blank hash after the dialog means no certificate was chosen, and signing
                    // cannot continue.
                    if (string.IsNullOrEmpty(certHashStr)) throw new ResponseException("X100007B");

                    // Conf.RegGUI is passed through to the lookup unchanged.
                    __Cert = VokoCertificate.GetCertByHash(certHashStr, Conf.RegGUI);
                }
                return __Cert;
            }
            set
            {
                __Cert = value;
            }
        }

        private string _VokoNamespace
        {
            get
            {
                // An empty root namespace is stored, but it is worked out again on the next read
                // because the check treats empty as unset.
                if (string.IsNullOrEmpty( __VokoNamespace))
                {
                    string first = _XmlDoc.DocumentElement.LocalName;
                    // The V1 constant is the fallback, kept when the root is a non-Envelope
                    // element in a SOAP schema namespace or when the lookup below throws.
                    __VokoNamespace = Constants.CONFIG_NAMESPACE_V1;
                    try
                    {
                        // For a root that is not Envelope, the root's own namespace is taken
                        // unless it starts with the SOAP schema prefix.
                        if ((first != "Envelope") && (!_XmlDoc.DocumentElement.NamespaceURI.StartsWith(@"http://schemas.xmlsoap.org")))
                        {
                            __VokoNamespace = _XmlDoc.DocumentElement.NamespaceURI;
                        }
                        else if (first == "Envelope")
                        {
                            XmlNodeList lst = _XmlDoc.DocumentElement.ChildNodes;
                            foreach (XmlNode xn in lst)
                            {
                                // Matching is case-insensitive, and if several children are named
                                // body the last one wins. If the body's first child is not an
                                // element, the cast throws and the fallback stays.
                                if (xn.LocalName.ToLower() == "body")
                                {
                                    __VokoNamespace = ((XmlElement)xn.FirstChild).NamespaceURI;
                                }
                            }
                        }
                    }
                    catch { }
                }
                return __VokoNamespace;
            }
        }

      
        /// <summary>
        /// Validates and parses the input in this order: a missing SrvInput throws X000002. When
        /// SecCrypt is true, a missing SrvCert throws X000003. Unparsable XML throws X100001.
        /// Missing SystemID and ProcessType are then written back into the caller's configuration
        /// object as defaults (DEFAULT_SYSTEM_ID and XSL).
        /// </summary>
        public QueryCreator(CommunicateConfiguration conf)
        {
            Conf = conf;
            _XmlDoc = new XmlDocument();

            if (string.IsNullOrEmpty(Conf.SrvInput)) throw new ResponseException("X000002");
            if (Conf.SecCrypt != null && Conf.SecCrypt.Value) if (string.IsNullOrEmpty(Conf.SrvCert)) throw new ResponseException("X000003");

            try
            {
                _XmlDoc.InnerXml = Conf.SrvInput;
            }
            catch (Exception)
            {
                throw new ResponseException("X100001");
            }

            // SHA512HASH is not in this list, so that signing mode skips the dialog and the
            // certificate attributes but is still handled by Sign.
            _SecSignBool = Conf.SecSign == SecSign.ARES || Conf.SecSign == SecSign.CEDR || Conf.SecSign == SecSign.VOKO ||
                Conf.SecSign == SecSign.VOKO512 || Conf.SecSign == SecSign.PDF;

            _AppendIAA = Conf.AppendIAA != null && Conf.AppendIAA != default(AppendIAA);

            if (string.IsNullOrEmpty(Conf.SystemID)) Conf.SystemID = Constants.DEFAULT_SYSTEM_ID;
            if (Conf.ProcessType == null) Conf.ProcessType = ProcessType.XSL;
        }

        /// <summary>
        /// Zavolá podpis dokumentu, podepíše XML - vyplní atribut ds:Signature
        /// </summary>
        /// <returns></returns>
        public Response CreateQuery()
        {
            // One converter instance serves both the PDF conversion and the later PDF signing.
            PdfConvertorEO convertor = new PdfConvertorEO();
            try
            {
                // Tells the confirmation dialog to show identity details instead of certificate
                // details.
                bool identityBased = false;
                byte[] pdfTempFile = null;

                // App info goes in first, then identity. Either way the base element ends up with
                // UIDkey, TimeStamp, AppInfo in that order.
                if (_AppendIAA)
                {
                    identityBased = true;
                    _AppendAppInfo(_XmlDoc);
                    _AppendIdentity(_XmlDoc);
                }

                _CleanXml(_XmlDoc);

                // Wrapping replaces _XmlDoc's content. In the SOW case with signing, the document
                // is signed here already, and Sign() later has no VOKO, VOKO512 or SHA512HASH work
                // unless SecSign also matches one of those.
                _ProcessEnvelope();

                // Added files are saved before conversion and the dialog, because both may resolve
                // the XSLT path inside TempPath.
                if (Conf.AddFiles != null) (new AddedFiles()).Save(Conf.AddFiles, TempPath);

                // Conversion runs after cleaning and wrapping, so the PDF reflects the final XML.
                if (Conf.ProcessType == ProcessType.PDF)
                {
                    // v tomto bodě je nejlepší udělat pdf konverzi
                    // rozhodování mezi xsl/pdf probíhá v rámci konvertoru
                    pdfTempFile = convertor.ConvertPdf(_XmlDoc, Conf.XsltPath, TempPath);
                }
                // The dialog takes _XmlDoc by reference and may throw to cancel or retry before
                // any signing below.
                if (_SecSignBool) _ShowBeforeSign(identityBased);

                if (Conf.ProcessType == ProcessType.PDF)
                {
                    // nyni teprve se provadi podpisove operace
                    var DoTS = false;
                    var DoIncludeTS = false;
                    var DoPdfTS = false;
                    // Default one-row, three-column table whose cells are null, used when no
                    // timestamp URL is configured.
                    string[,] TSdata = new string[1, 3];
                    if (Conf.AdditionalParams != null)
                    {
                        DoIncludeTS = Conf.AdditionalParams.AppendTimeStamp ?? false;
                        if (!string.IsNullOrEmpty(Conf.AdditionalParams.TimeStampUrl))
                        {
                            DoTS = true;
                            // Reads the first guid element in the Documents namespace. If none
                            // exists, indexing yields null, and the exception is reported as
                            // X100015 by the outer catch.
                            var guid = _XmlDoc.GetElementsByTagName("guid", "Documents")[0].InnerText;
                            // Builds the URL, login and password row. For example, URL "u" with
                            // guid "g" gives "u?guid=g"; an empty guid leaves the URL unchanged
                            // and turns off PDF timestamping.
                            TSdata = new string[,] { { Conf.AdditionalParams.TimeStampUrl + (string.IsNullOrEmpty(guid) ? null : "?guid=" + guid), _VokoRegistry.TsLogin, _VokoRegistry.TsPassword } };
                            DoPdfTS = !string.IsNullOrEmpty(guid);
                        }

                    }

                    // The timestamp hash is the configured one if set. Otherwise it is SHA256 when
                    // a guid was found, and null otherwise.
                    convertor.Sign(pdfTempFile, _XmlDoc, _Cert,
                        useOwnTimestamp: DoTS,
                        appendTimestamp: DoIncludeTS,
                        timestamp: TSdata,
                        signatureHashAlgorithm: Conf.SignatureHashAlgorithm,
                        timestampHashAlgorithm: Conf.TimeStampHashAlgorithm ?? (DoPdfTS ? Pds.Crypto.SigHashAlgorithm.SHA256 : null as Pds.Crypto.SigHashAlgorithm?));
                }
                else
                {
                    // Only VOKO, VOKO512 and SHA512HASH do work in Sign(). Other SecSign values leave
                    // the document unchanged.
                    Sign(_XmlDoc);
                }

            }
            catch (ResponseException)
            {
                // Coded errors, including RepeatResponseException, pass through unchanged so the
                // caller still sees the original code or type.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is reported under one code with the exception message as
                // replacement text.
                throw new ResponseException("X100015", e.Message);
            }
            // The signed, wrapped document is returned as text with status "0".
            return new Response(_XmlDoc.OuterXml, "0", null);
        }

        /// <summary>
        /// Záměrně si převzal název z WS
        /// </summary>
        /// <returns></returns>
        public XmlDocument Sign()
        {
            // Signs the instance's own document in place and returns that same object.
            return Sign(_XmlDoc);
        }

        /// <summary>
        /// Záměrně si převzal název z WS
        /// </summary>
        /// <returns></returns>
        public XmlDocument Sign(XmlDocument xmldoc)
        {
            // Only these cases change the document. It is modified in place, and the same instance
            // is returned.
            switch (Conf.SecSign)
            {
                case SecSign.VOKO:
                case SecSign.VOKO512:
                    // Both WS-Addressing Action and To take the service URL, and VOKO512 selects
                    // SHA512 over SHA256.
                    var vokoSoapSec = new VokoSoapSec
                    {
                        Action = Conf.SrvUrl,
                        To = Conf.SrvUrl,
                        HashAlgorithm = Conf.SecSign == SecSign.VOKO512 ? Pds.Crypto.SigHashAlgorithm.SHA512 : Pds.Crypto.SigHashAlgorithm.SHA256
                    };
                    vokoSoapSec.PerformSoapSecurity(xmldoc, _Cert);
                    break;
                case SecSign.SHA512HASH:
                    try
                    {
                        string password = null;
                        // The LDAP prompt runs only when both the configured password and the
                        // password hash are blank. Otherwise both configured values are passed on,
                        // even if one of them is blank.
                        if ((Conf.LdapPassword == null || Conf.LdapPassword.Trim().Length < 1) && (Conf.LdapPasswordHash == null || Conf.LdapPasswordHash.Trim().Length < 1))
                        {
                            GetPassword gpass = new GetPassword();
                            // A return of 1 raises the same code as cancelling the confirmation
                            // dialog; a blank password raises X130003.
                            if (gpass.GetPasswordLDAP(null, ref password, Conf.Owner) == 1) throw new ResponseException("X111111");
                            if (password == null || password.Trim().Length < 1) throw new ResponseException("X130003");

                            Sha512HashSec.GenHash(xmldoc, null, password);
                        }
                        else Sha512HashSec.GenHash(xmldoc, Conf.LdapPasswordHash, Conf.LdapPassword);
                    }
                    catch (ResponseException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        // Non-coded failures while hashing are reported as X100143.
                        throw new ResponseException("X100143");
                    }

                    break;
            }

            return xmldoc;
        }

        /// <summary>
        /// nastaví certhash v registrech
        /// </summary>
        /// <param name="certHashStr">hash</param>
        /// <param name="RememCertInfo">nastavení paměti</param>
        /// <returns></returns>
        private string _SetRegistryCert(string certHashStr, string RememCertInfo)
        {
            // The dialog may change both the hash and the remember setting through ref. The hash
            // is saved only when non-blank, but the remember setting is always written back.
            CertSelect cs = new CertSelect();
            cs.select(ref certHashStr, "Prosím vyberte certifikát pro podpis.", true, ref RememCertInfo);
            if (certHashStr != null && certHashStr.Trim() != "")
                _VokoRegistry.CertHash = certHashStr;
            _VokoRegistry.RememCertInfo = RememCertInfo;

            return certHashStr;
        }

        private void _ShowBeforeSign(bool identityBased)
        {
            // getDoNotShowBeforeSign() returning 2 forces the dialog and returning 1 suppresses
            // it. Any other value shows it unless SecSign is SHA512HASH or ShowBeforeSign is
            // false; a null counts as true.
            if ((Conf.getDoNotShowBeforeSign() != 1 && Conf.SecSign != SecSign.SHA512HASH && (Conf.ShowBeforeSign ?? true)) ||
                Conf.getDoNotShowBeforeSign() == 2)
            {
                //potvrzovací dialog - info o certifikátu
                ShowBeforeSign sbs = new ShowBeforeSign();
                var DoIncludeXMLtxt = Conf.DoNotShowXmlTxt ?? false;
                // When added files exist and XsltPath is a relative, non-http name, it is resolved
                // inside the temp directory. For example, "form.xsl" becomes TempPath +
                // "\form.xsl"; otherwise XsltPath is passed unchanged.
                string xslFilePath = (Conf.AddFiles?.Files.Count > 0 && !string.IsNullOrEmpty(Conf.XsltPath) && !Conf.XsltPath.ToLower().StartsWith("http")) ? TempPath + "\\" + Conf.XsltPath : Conf.XsltPath;
                if (identityBased)
                {
                    // The identity branch also passes SystemID, and _GetIdentityInfo relies on
                    // _AppendIdentity having filled _Identity.
                    sbs.ShowBefSign(
                        ref _XmlDoc,
                        _GetIdentityInfo(),
                        true,
                        true,
                        Conf.XsltType,
                        xslFilePath,
                        Conf.ProcessType == ProcessType.PDF ? PdfFileName : null,
                        TempPath,
                        Conf.Owner,
                        includeXmlStr: DoIncludeXMLtxt,
                        SystemID: Conf.SystemID);
                }
                else
                {
                    // Reading _Cert here can open the certificate selection dialog if no
                    // certificate was resolved yet.
                    sbs.ShowBefSign(
                        ref _XmlDoc,
                        VokoCertificate.GetCertInfo(_Cert),
                        true,
                        true,
                        Conf.XsltType,
                        xslFilePath,
                        Conf.ProcessType == ProcessType.PDF ? PdfFileName : null,
                        TempPath,
                        Conf.Owner,
                        includeXmlStr: DoIncludeXMLtxt);
                }
                // Cancel and Retry both close the dialog, wait 250 ms, delete the temp directory
                // and throw. Only the exception type differs, so the caller can tell them apart.
                if (sbs.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    sbs.Close();
                    System.Threading.Thread.Sleep(250);
                    _RemoveTempDir();
                    throw new ResponseException("X111111");
                }
                else if (sbs.DialogResult == System.Windows.Forms.DialogResult.Retry)
                {
                    sbs.Close();
                    System.Threading.Thread.Sleep(250);
                    _RemoveTempDir();
                    throw new RepeatResponseException();
                }
                sbs.Close();
            }
        }

        /// <summary>
        /// Replaces _XmlDoc's content with an enveloped version according to Conf.Envelope. ISVS,
        /// SOW3 and PVS throw X111113, and any unlisted value throws X111112.
        /// </summary>
        private void _ProcessEnvelope()
        {
            string exec = "SOAP";
            switch (Conf.Envelope)
            {
                case Envelope.NO:
                    break;
                case Envelope.SOA:
                    SoapEnvelope se = new SoapEnvelope(_XmlDoc, exec, exec, exec);
                    // Reloading from the envelope's text makes the wrapped form the document's
                    // only content.
                    _XmlDoc.LoadXml(se.OuterXml);
                    break;
                case Envelope.SOB:
                    var seb = new SoapEnvelope(_XmlDoc, exec, headerPrefix: "SOAP-ENV", bodyPrefix: exec);
                    // For SOB the whole original document, root included, is placed as the body
                    // content.
                    seb.Body.InnerXml = _XmlDoc.OuterXml;
                    //v hlavičce poslat pravou adresu
                    seb.Header.InnerXml = "<eps:endpoints xmlns:eps=\"http://schemas.biztalk.org/btf-2-0/endpoints\" " +
                       "SOAP-ENV:mustUnderstand=\"1\" Id=\"IdEndpoints\" " +
                       "xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                       "<eps:to><eps:address>https://wwwinfo.mfcr.cz/cgi-bin/aresds/xar.cgi</eps:address></eps:to>" +
                       "<eps:from><eps:address>POK</eps:address></eps:from>" +
                       "</eps:endpoints>" +
                       "<prop:properties SOAP-ENV:mustUnderstand=\"1\" xmlns:prop=\"http://schemas.biztalk.org/btf-2-0/properties\" " +
                       "Id=\"IdProperties\" " +
                       "xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                         "<prop:identity>" + Guid.NewGuid().ToString() + "</prop:identity>" +
                         "<prop:sentAt>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</prop:sentAt>" +
                         "<prop:expiresAt>" + DateTime.Now.AddMinutes(5.0).ToString("yyyy-MM-ddTHH:mm:ss") + "</prop:expiresAt>" +
                         "<prop:topic>topic</prop:topic>" +
                       "</prop:properties>" +
                       "<srv:services xmlns:srv=\"http://schemas.biztalk.org/btf-2-0/services\" " +
                          "SOAP-ENV:mustUnderstand=\"1\" Id=\"IdServices\" " +
                          "xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                          "<srv:commitmentReceiptRequest>" +
                             "<srv:sendTo>" +
                               "<srv:address>POK</srv:address>" +
                             "</srv:sendTo>" +
                             "<srv:sendBy>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</srv:sendBy>" +
                          "</srv:commitmentReceiptRequest>" +
                         "</srv:services>";
                    _XmlDoc.LoadXml(seb.OuterXml);
                    break;
                case Envelope.SOW:
                    if (_SecSignBool)
                    {
                        try
                        {
                            // With signing, the wrap uses SOAP-ENV prefixes and SoapSec signs
                            // immediately with _Cert, which may prompt for a certificate at this
                            // point.
                            SoapEnvelope se_w = new SoapEnvelope(_XmlDoc, "SOAP-ENV", "SOAP-ENV", "SOAP-ENV");
                            _XmlDoc.LoadXml(se_w.OuterXml);
                            var sec_w = new SoapSec();
                            sec_w.PerformSoapSecurity(_XmlDoc, _Cert);
                        }
                        catch (Exception wex)
                        {
                            // Any failure while wrapping or signing here is reported as X100098
                            // with the message.
                            throw new ResponseException("X100098", wex.Message);
                        }
                    }
                    else
                    {
                        SoapEnvelope se2 = new SoapEnvelope(_XmlDoc, exec, exec, exec);
                        _XmlDoc.InnerXml = se2.OuterXml;
                    }
                    break;
                case Envelope.ISVS:
                case Envelope.SOW3:
                case Envelope.PVS:
                    {
                        throw new ResponseException("X111113");
                    }
                default:
                    throw new ResponseException("X111112");
            }
        }

        private void _RemoveTempDir()
        {
            //odstranit temp adresář
            try
            {
                // Reading TempPath creates the directory if none existed yet, so a path always
                // exists to test. Delete errors are ignored.
                if (Directory.Exists(TempPath)) Directory.Delete(TempPath, true);

            }
            catch { }
        }

        /// <summary>
        /// Odebere obsah nodů signature(provede se validace proti xsd), pokud existuje
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        private XmlDocument _CleanXml(XmlDocument xmldoc)
        {
            // Removes the XML declaration and processing instructions, then reparses the document
            // from its own text so it holds only the remaining nodes.
            try
            {
                // The loop runs over a copy of ChildNodes, so removing a child does not end it
                // early. Any error is swallowed and the document is returned as it is.
                foreach (XmlNode node in xmldoc.ChildNodes.Cast<XmlNode>().ToList())
                {
                    if (node.NodeType == XmlNodeType.XmlDeclaration || node.NodeType == XmlNodeType.ProcessingInstruction)
                        xmldoc.RemoveChild(node);
                }
                xmldoc.InnerXml = xmldoc.OuterXml;
            }
            catch { }
            return xmldoc;
        }

        private VokoRegistryIdentity _GetIdentity(string systemId)
        {
            // Resolved once per instance; later calls return the cached identity whatever the
            // argument.
            if (_Identity == null)
            {
                // An empty argument selects DEFAULT_SYSTEM_ID; a non-empty one selects
                // Conf.SystemID rather than the argument's value.
                systemId = string.IsNullOrEmpty(systemId) ? Constants.DEFAULT_SYSTEM_ID : Conf.SystemID;

                var identity = _VokoRegistry.GetIdentity(systemId);

                //provede se jednou, pokud je dočasná identita, provede se jen jednou
                if (!string.IsNullOrEmpty(_VokoRegistry.TmpIdentity)) //používá se jen pokud je vyvolané z testu 
                {
                    try
                    {
                        _Identity = identity.Where(x => x.IdentValue == _VokoRegistry.TmpIdentity).ElementAt(0);
                    }
                    catch { }
                }
                // The temporary value is cleared unconditionally, so it applies to one resolution
                // only.
                _VokoRegistry.TmpIdentity = null;

                // No stored identities opens creation, exactly one is used directly, and several
                // open the selection dialog.
                if (_Identity == null)
                {
                    if (identity == null || identity.Count == 0)
                    {
                        //zobraz dotaz na novou identitu a nastav
                        CreateIdentity ci = new CreateIdentity();
                        _Identity = ci.AddIdentity(systemId, Conf.Owner);
                    }
                    else if (identity.Count == 1)
                    {
                        //nastav
                        _Identity = identity.ElementAt(0);
                    }
                    else
                    {
                        //zobraz select a nastav
                        Identita ident = new Identita();
                        _Identity = ident.SelectIdentity(systemId, Conf.Owner);
                    }
                }
            }

            return _Identity;
        }

        private string _GetIdentityInfo()
        {
            // Returns an empty string when no identity was resolved. Otherwise it returns value,
            // AD address and certificate info, with fixed text when the identity has no
            // certificate hash.
            if (_Identity != null)
            {
                string certinfo = "";
                if (!string.IsNullOrEmpty(_Identity.CertHash))
                {
                    certinfo = VokoCertificate.GetCertInfo(_Identity.CertHash, false);
                }
                else
                {
                    certinfo = "nezadán, bez podpisu";
                }
                return _Identity.IdentValue + "; AddressAD: " + _Identity.AddressAD + "; Certifikát: " + certinfo;
            }
            return "";
        }

        private XmlDocument _AppendIdentity(XmlDocument xmldoc)
        {
            try
            {
                VokoRegistryIdentity identity = _GetIdentity(Conf.SystemID);
                // A null result, such as from a cancelled creation or selection dialog, stops with
                // X100010.
                if (identity == null) throw new ResponseException("X100010");

                XmlElement baseElement = _GetBaseElement(xmldoc);

                //přidá atribut s UID
                XmlNodeList nodeList = xmldoc.GetElementsByTagName("UIDkey", _VokoNamespace);
                // The node list is live, so a UIDkey prepended here is nodeList[0] below.
                if (nodeList == null || nodeList.Count == 0)
                {
                    XmlElement newElement = xmldoc.CreateElement("vOKO", "UIDkey", _VokoNamespace);
                    baseElement.PrependChild(newElement);
                }
                // The attribute name comes from the identity's IdentType, and SetNamedItem
                // replaces an existing attribute with the same name.
                XmlNode nodeKey = xmldoc.CreateAttribute(identity.IdentType);
                XmlNode nodeValue = xmldoc.CreateTextNode(identity.IdentValue);
                nodeKey.AppendChild(nodeValue);
                nodeList[0].Attributes.SetNamedItem(nodeKey);

                //přidá certifikát a dodatečné informace
                if (_SecSignBool)
                {
                    if (Conf.SecSign != SecSign.SHA512HASH)
                    {
                        X509Certificate2 thiscert = VokoCertificate.GetCertByHash(identity.CertHash, true);
                        // Replaces the cached signing certificate, so later envelope, XML or PDF
                        // signing uses the identity's certificate.
                        _Cert = thiscert;

                        XmlNode certnodeKey = xmldoc.CreateAttribute("certificateSN");
                        XmlNode certnodeValue = xmldoc.CreateTextNode(thiscert.GetSerialNumberString());
                        certnodeKey.AppendChild(certnodeValue);
                        nodeList[0].Attributes.SetNamedItem(certnodeKey);

                        // EXTENDED adds owner, full subject, issuer organization and email. Any
                        // part that cannot be derived is written as "#NEDEF".
                        if (Conf.AppendIAA == AppendIAA.EXTENDED)
                        {
                            string certOwner = thiscert.GetNameInfo(X509NameType.SimpleName, false);
                            XmlNode certnodeKey2 = xmldoc.CreateAttribute("certificateOwner");
                            XmlNode certnodeValue2 = null;
                            try
                            {
                                certnodeValue2 = xmldoc.CreateTextNode(certOwner);
                            }
                            catch
                            {
                                certnodeValue2 = xmldoc.CreateTextNode("#NEDEF");
                            }
                            certnodeKey2.AppendChild(certnodeValue2);
                            nodeList[0].Attributes.SetNamedItem(certnodeKey2);

                            //organizace, issuer, email (pokud neexistuje v elementu u uživatele)
                            if (thiscert != null)
                            {
                                if (!string.IsNullOrEmpty(thiscert.Subject))
                                {
                                    XmlNode certnodeKey3 = xmldoc.CreateAttribute("certificateOrganization");
                                    XmlNode certnodeValue3 = null;
                                    try
                                    {
                                        certnodeValue3 = xmldoc.CreateTextNode(thiscert.Subject);
                                    }
                                    catch
                                    {
                                        certnodeValue3 = xmldoc.CreateTextNode("#NEDEF");
                                    }
                                    certnodeKey3.AppendChild(certnodeValue3);
                                    nodeList[0].Attributes.SetNamedItem(certnodeKey3);
                                }

                                if (thiscert.Issuer != null && thiscert.Issuer != "" && thiscert.Issuer.Length > 0)
                                {
                                    XmlNode certnodeKey4 = xmldoc.CreateAttribute("certificateIssuer");
                                    XmlNode certnodeValue4 = null;
                                    try
                                    {
                                        // The organization is cut from "O=" or "O =" up to the
                                        // next comma. For example, "CN=A, O=Org, C=CZ" gives
                                        // "Org". If O is missing or is the last component, Remove
                                        // or Substring throws and "#NEDEF" is used.
                                        int pos2 = thiscert.Issuer.IndexOf("O=");
                                        if (pos2 < 0) pos2 = thiscert.Issuer.IndexOf("O =");

                                        string organization = thiscert.Issuer.Remove(0, pos2);
                                        organization = organization.Substring(0, organization.IndexOf(","));
                                        organization = organization.Replace("O =", "").Replace("O=", "").Replace("\"", "");
                                        certnodeValue4 = xmldoc.CreateTextNode(organization);
                                    }
                                    catch (Exception)
                                    {
                                        certnodeValue4 = xmldoc.CreateTextNode("#NEDEF");
                                    }
                                    certnodeKey4.AppendChild(certnodeValue4);
                                    nodeList[0].Attributes.SetNamedItem(certnodeKey4);
                                }

                                //email, pokud neexistuje v elementu uživatele (Identita)
                                string emailStr = null;
                                // A missing email attribute makes the indexer return null. The
                                // exception is swallowed, so emailStr stays null and an email is
                                // taken from the certificate.
                                try { emailStr = nodeList[0].Attributes["email"].InnerText; }
                                catch { }

                                if ((thiscert.Subject != null && thiscert.Subject != "" && thiscert.Subject.Length > 0) && (emailStr == null || emailStr.Length < 1))
                                {
                                    XmlNode certnodeKey5 = xmldoc.CreateAttribute("email");
                                    XmlNode certnodeValue5 = null;
                                    try
                                    {
                                        // Same cut for "E=" or "E =" up to a comma. No E component
                                        // gives "#NEDEF", and an E component without a following
                                        // comma throws and also gives "#NEDEF".
                                        int pos3 = thiscert.Subject.IndexOf("E=");
                                        if (pos3 < 0) pos3 = thiscert.Subject.IndexOf("E =");
                                        if (pos3 > -1)
                                        {
                                            string email = thiscert.Subject.Remove(0, pos3);
                                            email = email.Substring(0, email.IndexOf(","));
                                            email = email.Replace("E =", "").Replace("E=", "").Replace("\"", "");
                                            certnodeValue5 = xmldoc.CreateTextNode(email);
                                        }
                                        else
                                        {
                                            certnodeValue5 = xmldoc.CreateTextNode("#NEDEF");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        certnodeValue5 = xmldoc.CreateTextNode("#NEDEF");
                                    }
                                    certnodeKey5.AppendChild(certnodeValue5);
                                    nodeList[0].Attributes.SetNamedItem(certnodeKey5);
                                }
                            }
                        }
                    }
                }
            }
            catch (ResponseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Non-coded failures while adding identity data are reported as X100009a.
                throw new ResponseException("X100009a", ex.Message);
            }

            return xmldoc;
        }

        /// <summary>
        /// Provede rozšíření dokumentu o informace o aplikaci a času podpisu
        /// </summary>
        /// <param name="xmldoc">dokument</param>
        /// <returns></returns>
        private XmlDocument _AppendAppInfo(XmlDocument xmldoc)
        {
            XmlElement timeElInfo;
            // An existing TimeStamp element is reused and later moved, not duplicated. Appending
            // the "type" attribute replaces an existing attribute of that name.
            if (xmldoc.GetElementsByTagName("TimeStamp", _VokoNamespace).Count > 0) timeElInfo = (XmlElement)xmldoc.GetElementsByTagName("TimeStamp", _VokoNamespace)[0];
            else timeElInfo = xmldoc.CreateElement("vOKO", "TimeStamp", _VokoNamespace);
            XmlAttribute xmAttr = xmldoc.CreateAttribute("type");
            xmAttr.InnerText = "base";
            timeElInfo.Attributes.Append(xmAttr);
            // Local time with UTC offset, in the form yyyy-MM-ddTHH:mm:ss followed by an offset
            // such as +01:00.
            timeElInfo.InnerXml = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            XmlElement appElInfo;
            if (xmldoc.GetElementsByTagName("AppInfo", _VokoNamespace).Count > 0) appElInfo = (XmlElement)xmldoc.GetElementsByTagName("AppInfo", _VokoNamespace)[0];
            else appElInfo = xmldoc.CreateElement("vOKO", "AppInfo", _VokoNamespace);
            // Replaces any AppInfo content with one AppModule element carrying the library
            // version. The prefix is declared inline so the fragment parses on its own.
            appElInfo.InnerXml = "<vOKO:AppModule id=\"calraTia.dll\" version=\"" + Com.ComLibVersion + "\"  " + "xmlns:vOKO=\"" + _VokoNamespace + "\" />";
            XmlElement baseElement = _GetBaseElement(xmldoc);
            XmlNodeList nodeChilds = xmldoc.GetElementsByTagName("UIDkey", _VokoNamespace);
            // With an existing UIDkey, both elements are inserted after it, TimeStamp last so it
            // lands first; without one, they are prepended.
            if (xmldoc.GetElementsByTagName("UIDkey", _VokoNamespace).Count > 0)
            {
                baseElement.InsertAfter(appElInfo, nodeChilds[0]);
                baseElement.InsertAfter(timeElInfo, nodeChilds[0]);
            }
            else
            {
                baseElement.PrependChild(appElInfo);
                baseElement.PrependChild(timeElInfo);
            }

            return xmldoc;
        }

        private XmlElement _GetBaseElement(XmlDocument xmldoc)
        {
            // The first Request element in the payload namespace is the base, then the first
            // Document element. If neither exists, X19001092 is thrown.
            XmlNodeList nodeList = xmldoc.GetElementsByTagName("Request", _VokoNamespace);
            if (nodeList.Count < 1) nodeList = xmldoc.GetElementsByTagName("Document", _VokoNamespace);
            if (nodeList.Count < 1) throw new ResponseException("X19001092");
            return (XmlElement)nodeList[0];
        }
    }

    /// <summary>
    /// Carries an error code as both ErrCode and Message, plus optional replacement strings and a
    /// response text.
    /// </summary>
    class ResponseException : Exception
    {
        /// <summary>
        /// The IList constructor replaces this list with the caller's list object rather than
        /// copying it.
        /// </summary>
        public IList<string> _Replacement = new List<string>();

        /// <summary>
        /// Leaves ErrCode and Message at their defaults; only RepeatResponseException uses it here.
        /// </summary>
        public ResponseException() { }

        public ResponseException(string errCode)
            : base(errCode)
        {
            ErrCode = errCode;
        }

        /// <summary>
        /// Chains to the code constructor first, then adds one replacement string.
        /// </summary>
        public ResponseException(string errCode, string replacement) : this(errCode)
        {
            Replacement.Add(replacement);
        }

        public ResponseException(string errCode, IList<string> replacement) : this(errCode)
        {
            _Replacement = replacement;
        }

        /// <summary>
        /// Adds the response text on top of the code and single replacement.
        /// </summary>
        public ResponseException(string errCode, string replacement, string response) : this(errCode, replacement)
        {
            Response = response;
        }

        /// <summary>
        /// kod chyby (error code)
        /// </summary>
        public string ErrCode { get; set; }

        public IList<string> Replacement
        {
            get
            {
                return _Replacement;
            }
        }

        /// <summary>
        /// odpověd ws_pdf
        /// volá se pokud je exception invokaována z ws WebServ.asmx
        /// </summary>
        public string Response { get; set; }
    }

    /// <summary>
    /// Raised when the user chooses Retry in the confirmation dialog. It has no error code, so
    /// callers recognise it by type.
    /// </summary>
    class RepeatResponseException : ResponseException
    {
        public RepeatResponseException() { }
    }

}
