using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;

namespace calraTia
{
    /// <summary>
    /// Registered COM clients bind to this GUID and ProgId, so changing either breaks them.
    /// ClassInterfaceType.None exposes only ICom to COM.
    /// </summary>
    [GuidAttribute("826CB5E2-1386-495d-A5BA-1CA46C0FB45F")]
    [ProgId ("calraTia.Com")]
    [ComDefaultInterface (typeof (ICom))]
    [ClassInterface (ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Com : ICom, IObjectSafety
    {
        /// <summary>
        /// Runs once, before the first instance or static member of Com is used.
        /// </summary>
        static Com() {
            LibraryResolver.Initialize();
        }

        public int GetInterfaceSafetyOptions( ref Guid riid,  out int pdwSupportedOptions,  out int pdwEnabledOptions)
        {
            // Reads local files and signs under the user's identity, so it is safe for no untrusted caller or data.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return 0;
        }

        public int SetInterfaceSafetyOptions( ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // E_FAIL when a host asks for an option: none is supported.
            return (dwOptionSetMask & dwEnabledOptions) == 0 ? 0 : unchecked((int)0x80004005);
        }

        /// <summary>
        /// Bit flags of IObjectSafety. The two methods above report none of them as supported or
        /// enabled.
        /// </summary>
        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
            INTERFACE_USES_DISPEX = 0x00000004,
            INTERFACE_USES_SECURITY_MANAGER = 0x00000008
        }

        #region GET COM VERZE + HELPERS
        /// <summary>
        /// Compared in _CheckVersion against the minimum version in the remote configuration. It
        /// must stay a string that Version can parse, or every check fails with XVersion001.
        /// </summary>
        public static string ComLibVersion {
            get {
                return "5.0.0.0";
            }
        }

        /// <summary>
        /// Checks version of this library and remote configuration.
        /// </summary>
        /// <param name="minVersion">Version inside configuration.</param>
        /// <exception cref="ResponseException">If version is less then required version.</exception>
        private void _CheckVersion(
            string minVersion) {
            try {
                Version version = new Version(Com.ComLibVersion);
                Version configVersion = new Version(minVersion);
                if (version.CompareTo(configVersion) < 0) {
                    // CHYBA:if this library less then version presented in configuration 
                    throw new ResponseException("XVersion002");
                }
            }
            catch (ResponseException) {
                // Rethrown first so that the catch-all below does not turn XVersion002 into
                // XVersion001.
                throw;
            }
            catch {
                // CHYBA:version can't be determined, this library is unusable
                throw new ResponseException("XVersion001");
            }
        }
        #endregion

        #region Metody
        /// <summary>
        /// Metoda pro odeslání dokumentu na server  - PODPIS V CURRENT USER
        /// </summary>
        /// <param name="srvURL">URL serveru (pokud nemá začátek "http://" nebo "https://" - lokální soubor)</param>
        /// <param name="Input">Posílaný fragment</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace 1 - 'jednoduchý' podpis (doplněn IAA) 2 - autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut = 2</param>
        /// <param name="srvPwd">Heslo pro srvAut = 2</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        [Obsolete]
        public string Odesli(string srvURL, ref string Input, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, IWin32Window owner, ref string ErrCode, ref string ErrString) {
            // Passes no proxy: a null address and port 0.
            return Odesli(srvURL, ref Input, srvUcer, srvAut, srvLogin, srvPwd, regGUI, owner, null, 0, ref ErrCode, ref ErrString);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server  - PODPIS V CURRENT USER
        /// </summary>
        /// <param name="srvURL">URL serveru (pokud nemá začátek "http://" nebo "https://" - lokální soubor)</param>
        /// <param name="Input">Posílaný fragment</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace 1 - 'jednoduchý' podpis (doplněn IAA) 2 - autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut = 2</param>
        /// <param name="srvPwd">Heslo pro srvAut = 2</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="proxyUri">Data pro použití proxy serveru</param>
        /// <param name="proxyPort">Port pro použití proxy serveru</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        [Obsolete]
        public string Odesli(string srvURL, ref string Input, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, IWin32Window owner, String proxyUri, int proxyPort, ref string ErrCode, ref string ErrString) {
            // Passes no SOAPAction.
            return Odesli(srvURL, ref Input, null, srvUcer, srvAut, srvLogin, srvPwd, regGUI, owner, proxyUri, proxyPort, ref ErrCode, ref ErrString);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server  - PODPIS V CURRENT USER
        /// </summary>
        /// <param name="srvURL">URL serveru (pokud nemá začátek "http://" nebo "https://" - lokální soubor)</param>
        /// <param name="Input">Posílaný fragment</param>
        /// <param name="SOAPAction">SOAPAction</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace 1 - 'jednoduchý' podpis (doplněn IAA) 2 - autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut = 2</param>
        /// <param name="srvPwd">Heslo pro srvAut = 2</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="proxyUri">Data pro použití proxy serveru</param>
        /// <param name="proxyPort">Port pro použití proxy serveru</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        [Obsolete]
        public string Odesli(string srvURL, ref string Input, string SOAPAction, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, IWin32Window owner, String proxyUri, int proxyPort, ref string ErrCode, ref string ErrString) {
            SendConfiguration conf = new SendConfiguration();
            conf.SrvUrl      = srvURL;
            conf.SrvInput    = Input;
            conf.SOAPAction  = SOAPAction;
            conf.SrvUcer     = srvUcer;
            conf.SrvLogin    = srvLogin;
            conf.SrvPwd      = srvPwd;
            conf.RegGUI      = regGUI;
            conf.Owner       = owner;
            conf.ProxyURL    = proxyUri;
            conf.ProxyPort   = proxyPort;
            // Only the fields set above go into the send. The server's error code and text come
            // back through ErrCode and ErrString.
            Response response = Send(conf);
            ErrCode   = response.ExC;
            ErrString = response.ExT;
            return response.resp;
        }

        /// <summary>
        /// A new Sender is built for every call.
        /// </summary>
        public Response Send(SendConfiguration conf) {
            return new Sender(conf).Send();
        }

        /// <summary>
        /// Metoda pro editaci systemIdentityInfo - CurrentUser 
        /// </summary>
        /// <param name="systemId">ID aplikace</param>
        public void EditIdentity(string systemId) {
            Identita id= new Identita();
            id.EditIdentity(systemId);
        }

        /// <summary>
        /// Performs communication.
        /// </summary>
        /// <param name="config">Configuration.</param>
        /// <returns>Response.</returns>
        private Response _Communicate(CommunicateConfiguration config) {
            // Without input, only a plain send is done. Otherwise a query is created from the
            // input and, when a server URL is given, sent as a second request.
            try {
                SendConfiguration sendConfig = new SendConfiguration();
                sendConfig.SrvUrl    = config.SrvUrl;
                sendConfig.SrvInput  = config.SrvInput;
                sendConfig.SrvUcer   = config.SrvUcer;
                sendConfig.SrvLogin  = config.SrvLogin;
                sendConfig.SrvPwd    = config.SrvPwd;
                sendConfig.RegGUI    = config.RegGUI;
                sendConfig.Owner     = config.Owner;
                sendConfig.ProxyURL  = config.ProxyUri;
                sendConfig.ProxyPort = config.ProxyPort;

                // fetch response from service
                if (String.IsNullOrEmpty(config.SrvInput)) {
                    return Send(sendConfig);
                }

                // create request
                Response response = null;
                // CreateQuery is repeated for as long as each attempt throws
                // RepeatResponseException; any other ResponseException ends the loop. If no
                // attempt produced a response, the last exception is rethrown and becomes the
                // returned Response below.
                try {
                    response = this.CreateQuery(config);
                } catch (ResponseException re) {
                    while (re != null && re is RepeatResponseException) {
                        try {
                            re = null;
                            response = this.CreateQuery(config);
                        }
                        catch(ResponseException e1) {
                            re = e1;
                        }
                    }
                    if (response == null) {
                        throw re;
                    }
                }

                // An error response that has text is returned without sending. An error code with
                // null text goes on to the next step.
                if (response.ExC != "0" && response.ExT != null) {
                    return response;
                }

                // A null URL, or one shorter than 5 characters, returns the created query itself
                // without sending it.
                if (config.SrvUrl             == null || (config.SrvUrl != null && config.SrvUrl.Length < 5)) {
                    return response;
                }

                // original response is located in response.resp

                if (config.AdditionalParams != null && !String.IsNullOrEmpty(config.AdditionalParams.SOAPAction)) {
                    sendConfig.SOAPAction = config.AdditionalParams.SOAPAction;
                }
                // The created query replaces the caller's input as the body of the send.
                sendConfig.SrvInput  = response.resp;
                return Send(sendConfig);
            } catch(ResponseException re) {
                return new Response(re);
            } catch(Exception e) {
                    return new Response("Chyba aplikace", "1", e.Message);
            }            
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server - nové volání s Context parametrem.
        /// </summary>
        /// <param name="configXml">Konfigurace.</param>
        /// <param name="inputXml">Posílaný fragment.</param>
        /// <returns>Reakce </returns>
        public Response Communicate(string configXml, string inputXml)
        {
            Serializer<CommunicateConfiguration> s = new Serializer<CommunicateConfiguration>();
            // The configuration XML must use the CONFIG_NAMESPACE_V1 namespace.
            CommunicateConfiguration cfg = s.Deserialize(configXml, Constants.CONFIG_NAMESPACE_V1);
            return this.Communicate(cfg, inputXml);
        }

        public Response Communicate(string configXml, string inputXml, string proxyConfigXml)
        {
            Serializer<CommunicateConfiguration> s = new Serializer<CommunicateConfiguration>();
            CommunicateConfiguration cfg = s.Deserialize(configXml, Constants.CONFIG_NAMESPACE_V1);
            // The input and proxy values from the arguments override whatever the configuration
            // XML held.
            cfg.SrvInput = inputXml;
            Serializer<ProxyConfiguration> sp = new Serializer<ProxyConfiguration>();
            ProxyConfiguration proxy = sp.Deserialize(proxyConfigXml, Constants.CONFIG_NAMESPACE_V1);
            cfg.ProxyPort = proxy.ProxyPort;
            cfg.ProxyUri  = proxy.ProxyUri;
            return this._Communicate(cfg);
        }

        public Response Communicate(CommunicateConfiguration config, string inputXml)
        {
            // The caller's configuration object is changed: its SrvInput is overwritten.
            config.SrvInput = inputXml;
            return this._Communicate(config);
        }
        
        public Response Communicate(CommunicateConfiguration config, string inputXml, ProxyConfiguration proxyConfig)
        {
            config.SrvInput = inputXml;
            // proxyConfig must not be null. Its values replace any proxy already set in config.
            config.ProxyUri = proxyConfig.ProxyUri;
            config.ProxyPort = proxyConfig.ProxyPort;
            return this._Communicate(config);
        }

        /// <summary>
        /// Vytvoří požadavek.
        /// </summary>
        /// <param name="config">konfigurace</param>
        /// <returns>odpověď</returns>
        public Response CreateQuery(CommunicateConfiguration config) {
            return new QueryCreator(config).CreateQuery();
        }

        /// <summary>
        /// Metoda pro odeslání a příjem univerzání (podepisování error).
        /// </summary>
        /// <param name="configUrl">URL konfigurace.</param>
        /// <param name="inputXml">Posílaný fragment.</param>
        /// <returns>
        /// Reakce.
        /// </returns>
        public Response ComunicateUni(string configUrl, string inputXml)
        {
            // Passes no proxy: a null address and port 0.
            return this.ComunicateUni(configUrl, inputXml, null, 0);
        }

        public Response ComunicateUni(string configUrl, string inputXml, string proxyUri, int proxyPort)
        {
            // This configuration is read in this namespace, not in CONFIG_NAMESPACE_V1.
            string ns = "http://www.norvatec.eu/vOKO/v0200";
            try
            {
                CommunicateConfiguration conf = this._FetchConfiguration<CommunicateConfiguration>(configUrl, inputXml, proxyUri, proxyPort, ns);
                conf.SrvInput       = inputXml;
                conf.ProxyUri       = proxyUri;
                conf.ProxyPort      = proxyPort;
                return this._Communicate(conf);
            }
            catch(ResponseException re)
            {
                // Only ResponseException needs catching here, because _Communicate already returns
                // every failure as a Response.
                return new Response(re);
            }
        }

        public Response ComunicateS(string configUrl, string srvInput) {
            return this.ComunicateS(configUrl, srvInput, null, 0);
        }

        public Response ComunicateS(string configUrl, string srvInput, string proxyUri, int proxyPort) {
            // Namespaces are ignored when reading this configuration. Failures here, in the
            // version check, in parsing and in the XPath lookups are thrown to the caller instead
            // of being returned as a Response.
            CommunicateSConfiguration conf = this._FetchConfigurationIgnoreNS<CommunicateSConfiguration>(configUrl, srvInput, proxyUri, proxyPort);

            this._CheckVersion(conf.MincalraTiaVersion);

            // AppendIAA is forced to NONE and carried into conf2 below.
            conf.AppendIAA = AppendIAA.NONE;
            conf.SrvAut = 0;

            XmlDocument input = new XmlDocument();
            // No external DTD or entity is fetched while parsing the input.
            input.XmlResolver = null;
            try {
                input.LoadXml(srvInput);
            }
            catch(Exception e) {
                // Input that is not well-formed XML is reported as X100001 with the parser
                // message.
                throw new ResponseException("X100001", null, e.Message);
            }

            // build query
            string query = null;
            query += @"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>";
            query += @"<SOAP:Envelope xmlns:SOAP=""http://schemas.xmlsoap.org/soap/envelope/"">";
            query += @"<SOAP:Body>";
            // The timestamp is UTC but carries no zone designator.
            query += @"<vOKO:Request id=""vOKO"" dateTime=""" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") + @""" vOKOid=""" + conf.FormType + @""" xmlns:vOKO=""http://vOKOserver/vOKO/XSD/vOKO/v0100"" >";
            // Values read by XPath are escaped for XML. A path that matches nothing leaves the
            // attribute or element empty.
            query += @"<vOKO:UIDkey userID="""" ldapCN=""" + SecurityElement.Escape(this._FindValue(input, conf.LdapCnXpath)) + @""" addressAD=""default"" certificateSN="""" />";
            query += @"<vOKO:DataRequest recordCount=""1"" responseLang=""CZE"">";
            query += @"<EPO:REQUEST adviceExt=""xml"" xsi:schemaLocation=""http://vOKOserver/vOKO/XSD/EPO/v0100 http://vOKOserver/vOKO/XSD/EPO/v0100/EPO.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:EPO=""http://vOKOserver/vOKO/XSD/EPO/v0100"">";
            query += @"<EPO:ReqRecord id=""record"" number=""1"">";
            query += @"<EPO:IDPODANI>" + SecurityElement.Escape(this._FindValue(input, conf.IdPodaniXpath)) + @"</EPO:IDPODANI>";
            query += @"<EPO:SUBJEKTID>" + SecurityElement.Escape(this._FindValue(input, conf.SzrIdXpath)) + @"</EPO:SUBJEKTID>";
            query += @"<EPO:FORM CODE=""" + conf.FormType + @""">";
            // The input's whole document element is embedded as markup. The input's XML
            // declaration is dropped.
            query += input.DocumentElement.OuterXml;
            query += @"</EPO:FORM>";
            query += @"</EPO:ReqRecord>";
            query += @"</EPO:REQUEST>";
            query += @"</vOKO:DataRequest>";
            query += @"</vOKO:Request>";
            query += @"</SOAP:Body>";
            query += @"</SOAP:Envelope>";

            XmlDocument qDoc = new XmlDocument();
            qDoc.XmlResolver = null;
            // Throws XmlException if the assembled envelope is not well-formed; it is not caught
            // here.
            qDoc.LoadXml(query);

            // The query is sent with fixed settings: XSL processing, the registry-mode UID path,
            // VOKO signature, no encryption, GUI on and UCS type N.
            CommunicateConfiguration conf2 = new CommunicateConfiguration();
            conf2.SrvUrl      = conf.SrvUrl;
            conf2.SrvInput    = query;
            conf2.ProcessType = ProcessType.XSL;
            conf2.UidPath     = Constants.UIDPATH_REGISTRYMODE;
            conf2.Envelope    = conf.Envelope;
            conf2.AppendIAA   = conf.AppendIAA;
            conf2.SystemID    = conf.SystemID;
            conf2.SecSign     = SecSign.VOKO;
            conf2.SecCrypt    = false;
            conf2.RegGUI      = true;
            conf2.UcsType     = UcsType.N;
            conf2.XsltType    = conf.XsltType;
            conf2.XsltPath    = conf.XsltPath;
            conf2.ProxyUri    = proxyUri;
            conf2.ProxyPort   = proxyPort;

            return this._Communicate(conf2);
        }

        /// <summary>
        /// All values arrive as strings and are converted by the configuration setters. A null
        /// srvAut becomes 0. Non-numeric srvAut throws FormatException before _Communicate can
        /// catch it.
        /// </summary>
        public Response Comunicate(
                    string srvURL, string srvInput, string srvCert,
                    string srvAut, string srvUcer, string uidPath, string Envelope, string appendIAA, string systemID, string secSign,
                    string secCrypt, string regGUI, string ucsType, string xsltType, string  xsltPath)
        {
            CommunicateConfiguration conf = new CommunicateConfiguration();
            conf.SrvUrl      = srvURL;
            conf.SrvInput    = srvInput;
            conf.SrvCert     = srvCert;
            conf.SrvAut      = Convert.ToInt32(srvAut);
            conf.SrvUcer     = srvUcer;
            conf.UidPath     = uidPath;
            conf.EnvelopeAsString  = Envelope;
            conf.AppendIAAAsString = appendIAA;
            conf.SystemID    = systemID;
            conf.SecSignAsString   = secSign;
            conf.SecCryptString    = secCrypt;
            conf.RegGUIString      = regGUI;
            conf.UcsTypeAsString   = ucsType;
            conf.XsltPath    = xsltPath;
            conf.XsltType    = xsltType;

            return _Communicate(conf);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server
        /// PODPIS V CURRENT USER
        /// </summary>
        /// <param name="srvURL">URL serveru</param>
        /// <param name="srvInput">Posílaný fragment</param>
        /// <param name="addFiles">Připojené soubory, definice odpovídá prvku AddFiles ve vOKO formátu komunikace;</param>
        /// <param name="srvCert">Nespecifikováno</param>
        /// <param name="processType">Nespecifikováno</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace 1 - 'jednoduchý' podpis (doplněn IAA) 2 - autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut<>0</param>
        /// <param name="srvPwd">Heslo pro srvAut<>0</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="uidPath">Nespecifikováno</param>
        /// <param name="Envelope">Požadavek na/ignorace SOAP obálky</param>
        /// <param name="appendIAA">Nespecifikováno</param>
        /// <param name="systemID">Identifikátor aplikace</param>
        /// <param name="secSign">Nespecifikováno</param>
        /// <param name="secCrypt">Nespecifikováno</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="ucsType">Nespecifikováno</param>
        /// <param name="LdapPassword">Nespecifikováno</param>
        /// <param name="LdapPasswordHash">Nespecifikováno</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        public string Comunicate(
                    string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope,
                    int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    IWin32Window owner, string xsltType, string  xsltPath, ref string ErrCode, ref string ErrString)
        {
            // Delegates with no proxy: a null address and port 0.
            return Comunicate(
                   srvURL, ref srvInput, addFiles, srvCert, processType, srvAut, srvLogin, srvPwd, srvUcer, uidPath, Envelope,
                   appendIAA, systemID, secSign, secCrypt, regGUI, ucsType, LdapPassword, LdapPasswordHash, owner, 
                   xsltType, xsltPath, null, 0, ref ErrCode, ref ErrString);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server
        /// PODPIS V CURRENT USER s proxyUri
        /// </summary>
        /// <param name="srvURL">URL serveru</param>
        /// <param name="srvInput">Posílaný fragment</param>
        /// <param name="addFiles">Připojené soubory, definice odpovídá prvku AddFiles ve vOKO formátu komunikace;</param>
        /// <param name="srvCert">Nespecifikováno</param>
        /// <param name="processType">Nespecifikováno</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace 1 - 'jednoduchý' podpis (doplněn IAA) 2 - autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut<>0</param>
        /// <param name="srvPwd">Heslo pro srvAut<>0</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="uidPath">Nespecifikováno</param>
        /// <param name="Envelope">Požadavek na/ignorace SOAP obálky</param>
        /// <param name="appendIAA">Nespecifikováno</param>
        /// <param name="systemID">Identifikátor aplikace</param>
        /// <param name="secSign">Nespecifikováno</param>
        /// <param name="secCrypt">Nespecifikováno</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="ucsType">Nespecifikováno</param>
        /// <param name="LdapPassword">Nespecifikováno</param>
        /// <param name="LdapPasswordHash">Nespecifikováno</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="proxyUri">Data pro použití proxy serveru</param>
        /// <param name="proxyPort">Port pro použití proxy serveru</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        public string Comunicate(
                    string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope,
                    int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    string xsltType, string  xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString)
        {
            // Delegates with no owner window.
            return Comunicate(
                   srvURL, ref srvInput, addFiles, srvCert, processType, srvAut, srvLogin, srvPwd, srvUcer, uidPath, Envelope,
                   appendIAA, systemID, secSign, secCrypt, regGUI, ucsType, LdapPassword, LdapPasswordHash, null, 
                   xsltType, xsltPath, proxyUri, proxyPort, ref ErrCode, ref ErrString);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server
        /// PODPIS V CURRENT USER s owner a proxyUri
        /// </summary>
        /// <param name="srvURL">URL serveru</param>
        /// <param name="srvInput">Posílaný fragment</param>
        /// <param name="addFiles">Připojené soubory, definice odpovídá prvku AddFiles ve vOKO formátu komunikace;</param>
        /// <param name="srvCert">Nespecifikováno</param>
        /// <param name="processType">Nespecifikováno</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace; 1 - 'jednoduchý' podpis (doplněn IAA); 2 <- autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut<>0</param>
        /// <param name="srvPwd">Heslo pro srvAut<>0</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="uidPath">Nespecifikováno</param>
        /// <param name="Envelope">Požadavek na/ignorace SOAP obálky</param>
        /// <param name="appendIAA">Nespecifikováno</param>
        /// <param name="systemID">Identifikátor aplikace</param>
        /// <param name="secSign">Nespecifikováno</param>
        /// <param name="secCrypt">Nespecifikováno</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="ucsType">Nespecifikováno</param>
        /// <param name="LdapPassword">Nespecifikováno</param>
        /// <param name="LdapPasswordHash">Nespecifikováno</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="proxyUri">Data pro použití proxy serveru</param>
        /// <param name="proxyPort">Port pro použití proxy serveru</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        public string Comunicate(
                    string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope,
                    int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    IWin32Window owner, string xsltType, string  xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString)
        {
            // Delegates with no showBeforeSign value and no additional parameters.
            return Comunicate(
                   srvURL, ref srvInput, addFiles, srvCert, processType, srvAut, srvLogin, srvPwd, srvUcer, uidPath, Envelope,
                   appendIAA, systemID, secSign, secCrypt, regGUI, ucsType, LdapPassword, LdapPasswordHash, owner,
                   null, null, xsltType, xsltPath, proxyUri, proxyPort, ref ErrCode, ref ErrString);
        }

        /// <summary>
        /// Metoda pro odeslání dokumentu na server
        /// PODPIS V CURRENT USER s owner a proxyUri
        /// </summary>
        /// <param name="srvURL">URL serveru</param>
        /// <param name="srvInput">Posílaný fragment</param>
        /// <param name="addFiles">Připojené soubory, definice odpovídá prvku AddFiles ve vOKO formátu komunikace;</param>
        /// <param name="srvCert">Nespecifikováno</param>
        /// <param name="processType">Nespecifikováno</param>
        /// <param name="srvAut">0 - standardní vOKO autentizace; 1 - 'jednoduchý' podpis (doplněn IAA); 2 <- autentifikační password (doplněn IAA)</param>
        /// <param name="srvLogin">Login pro srvAut<>0</param>
        /// <param name="srvPwd">Heslo pro srvAut<>0</param>
        /// <param name="srvUcer">Určení protistrany (IČ)</param>
        /// <param name="uidPath">Nespecifikováno</param>
        /// <param name="Envelope">Požadavek na/ignorace SOAP obálky</param>
        /// <param name="appendIAA">Nespecifikováno</param>
        /// <param name="systemID">Identifikátor aplikace</param>
        /// <param name="secSign">Nespecifikováno</param>
        /// <param name="secCrypt">Nespecifikováno</param>
        /// <param name="regGUI">Zda zobrazovat dotazování/chyby pomocí GUI</param>
        /// <param name="ucsType">Nespecifikováno</param>
        /// <param name="LdapPassword">Nespecifikováno</param>
        /// <param name="LdapPasswordHash">Nespecifikováno</param>
        /// <param name="owner">Parent objekt</param>
        /// <param name="showBeforeSign">Zda se má zobrazovat dotaz na podpis po vyplnění všech hodnot - null = fallback na nastaveni ve vOKO registrech.</param>
        /// <param name="additionalParams">Přídavné parametry.</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="proxyUri">Data pro použití proxy serveru</param>
        /// <param name="proxyPort">Port pro použití proxy serveru</param>
        /// <param name="ErrCode">Chybový kód reakce vOKO</param>
        /// <param name="ErrString">Chybová hláška reakce vOKO</param>
        /// <returns>Reakce vOKO serveru</returns>
        public string Comunicate(
                    string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope,
                    int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    IWin32Window owner, bool? showBeforeSign, Dictionary<String, String> additionalParams, string xsltType, string xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString)
        {
            // The server's error code and text come back through ErrCode and ErrString. The return
            // value is the response body.
            CommunicateConfiguration conf = new CommunicateConfiguration();
            conf.SrvUrl                     = srvURL;
            conf.SrvInput                   = srvInput;
            conf.AddFilesAsString           = addFiles;
            conf.SrvCert                    = srvCert;
            conf.ProcessTypeAsString        = processType;
            conf.SrvAut                     = srvAut;
            conf.SrvLogin                   = srvLogin;
            conf.SrvPwd                     = srvPwd;
            conf.SrvUcer                    = srvUcer;
            conf.UidPath                    = uidPath;
            conf.EnvelopeAsString           = Envelope;
            conf.AppendIAAAsString          = Convert.ToString(appendIAA);
            conf.SystemID                   = systemID;
            conf.SecSignAsString            = secSign;
            conf.SecCrypt                   = secCrypt;
            conf.RegGUI                     = regGUI;
            conf.UcsTypeAsString            = ucsType;
            conf.LdapPassword               = LdapPassword;
            conf.LdapPasswordHash           = LdapPasswordHash;
            conf.Owner                      = owner;
            conf.ShowBeforeSign             = showBeforeSign;
            conf.AdditionalParamsAsDictionary = additionalParams;
            conf.XsltPath                   = xsltPath;
            conf.XsltType                   = xsltType;
            conf.ProxyUri                   = proxyUri;
            conf.ProxyPort                  = proxyPort;

            Response response = _Communicate(conf);
            ErrCode = response.ExC;
            ErrString = response.ExT;
            return response.resp;
        }

        /// <summary>
        /// Metoda pro generování datové struktury dotazu do vOKO Business Portálu (podepisování error).
        /// Je použita jako součást metody Comunicate()
        /// </summary>
        /// <param name="srvInput">string - Vlastní data dotazu do vOKO</param>
        /// <param name="addFiles">string - pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="guidGenURL"></param>
        /// <param name="srvCrt">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="processType">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="srvAut">int - Typ požadované autentizace: 0 - strukturovaný, 1 - IAA </param>
        /// <param name="uidPath"></param>
        /// <param name="Envelope">string - pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="appendIAA">int - Tím, že neexistuje atribut Context, tak One</param>
        /// <param name="systemID">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="secSignText"></param>
        /// <param name="secCrypt">bool - Určuje, zda jsou data šifrována. Implicitně je hodnota False - data nejsou šifrována.</param>
        /// <param name="regGUI">bool - Standardně true nebo lze vynechat - Zobrazuje podrobnosti o správně vyřešeném požadavku. Pokud je false, tak nezobrazuje podrobnosti.</param>
        /// <param name="ucsType">string - Implicitně je hodnota nastavena na hodnotu N - neexistuje, pak se defaultní hodnota ZIP.</param>
        /// <param name="LdapPassword">string - Nepoužívá se</param>
        /// <param name="LdapPasswordHash">string - Nepoužívá se</param>
        /// <param name="owner">IWin32Window</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="ErrCode">string - Do proměnné je načten chybový kód v případě, že server vrátil odpověď ve tvaru Somefault nebo pokud dojde k chybě při zpracování požadavku (default hodnota je także 0).</param>
        /// <param name="ErrString">string - Do proměnné je načten text chybové hlášky v případě, že server vrátil odpověď vkládající chybový kód. V tomto případě nedochází k zobrazení chybových hlášek z calraTia (tj. GUI neobsahuje dialog zobrazující text z proměnné ErrString).</param>
        /// <returns>string - Datová struktura pro Business portal.</returns>
        public string vytvorDotaz(
                    ref string srvInput, string addFiles, string guidGenURL, string srvCrt, string processType, int srvAut, string uidPath,
                    string Envelope, int appendIAA, string systemID, string secSignText, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    IWin32Window owner, string xsltType, string  xsltPath, ref string ErrCode, ref string ErrString)
        {
            // Delegates with no showBeforeSign value and no additional parameters.
            return vytvorDotaz(
                    ref srvInput, addFiles, guidGenURL, srvCrt, processType, srvAut, uidPath,
                    Envelope, appendIAA, systemID, secSignText, secCrypt, regGUI, ucsType, LdapPassword, LdapPasswordHash, owner,
                    null, null, xsltType, xsltPath, ref ErrCode, ref ErrString);
        }
        /// <summary>
        /// Metoda pro generování datové struktury dotazu do vOKO Business Portálu (podepisování error).
        /// Je použita jako součást metody Comunicate()
        /// </summary>
        /// <param name="srvInput">string - Vlastní data dotazu do vOKO</param>
        /// <param name="addFiles">string - pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="guidGenURL"></param>
        /// <param name="srvCert">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="processType">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="srvAut">int - Typ požadované autentizace: 0 - strukturovaný, 1 - IAA </param>
        /// <param name="uidPath"></param>
        /// <param name="Envelope">string - pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="appendIAA">int - Tím, že neexistuje atribut Context, tak One</param>
        /// <param name="systemID">string - Pouze pro informaci do datové struktury (v chybovém stavu)</param>
        /// <param name="secSignText"></param>
        /// <param name="secCrypt">bool - Určuje, zda jsou data šifrována. Implicitně je hodnota False - data nejsou šifrována.</param>
        /// <param name="regGUI">bool - Standardně true nebo lze vynechat - Zobrazuje podrobnosti o správně vyřešeném požadavku. Pokud je false, tak nezobrazuje podrobnosti.</param>
        /// <param name="ucsType">string - Implicitně je hodnota nastavena na hodnotu N - neexistuje, pak se defaultní hodnota ZIP.</param>
        /// <param name="LdapPassword">string - Nepoužívá se</param>
        /// <param name="LdapPasswordHash">string - Nepoužívá se</param>
        /// <param name="owner">IWin32Window</param>
        /// <param name="showBeforeSign">Zda se má zobrazovat dotaz na podpis po vyplnění všech hodnot - null = fallback na nastaveni ve vOKO registrech.</param>
        /// <param name="additionalParams">Přídavné parametry.</param>
        /// <param name="xsltType">Pokud se má aplikovat XSLT. Platné hodnoty jsou "Path", "SourceCode", "" (neprázdné)</param>
        /// <param name="xsltPath">Dle xsltType je to cesta k souboru nebo jeho obsah.</param>
        /// <param name="ErrCode">string - Do proměnné je načten chybový kód v případě, že server vrátil odpověď ve tvaru Somefault nebo pokud dojde k chybě při zpracování požadavku (default hodnota je także 0).</param>
        /// <param name="ErrString">string - Do proměnné je načten text chybové hlášky v případě, že server vrátil odpověď vkládající chybový kód. V tomto případě nedochází k zobrazení chybových hlášek z calraTia (tj. GUI neobsahuje dialog zobrazující text z proměnné ErrString).</param>
        /// <returns>string - Datová struktura pro Business portal.</returns>
        public string vytvorDotaz(
                    ref string srvInput, string addFiles, string guidGenURL, string srvCert, string processType, int srvAut, string uidPath,
                    string Envelope, int appendIAA, string systemID, string secSignText, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash,
                    IWin32Window owner, bool? showBeforeSign, Dictionary<String, String> additionalParams, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString)
        {
            // No server URL is set, so the query is created here and never sent.
            CommunicateConfiguration config = new CommunicateConfiguration();
            config.SrvInput                   = srvInput;
            config.AddFilesAsString           = addFiles;
            config.SrvCert                    = srvCert;
            config.ProcessTypeAsString        = processType;
            config.SrvAut                     = srvAut;
            config.UidPath                    = uidPath;
            config.EnvelopeAsString           = Envelope;
            config.AppendIAAAsString          = Convert.ToString(appendIAA);
            config.SystemID                   = systemID;
            config.SecSignAsString            = secSignText;
            config.SecCrypt                   = secCrypt;
            config.RegGUI                     = regGUI;
            config.UcsTypeAsString            = ucsType;
            config.LdapPassword               = LdapPassword;
            config.LdapPasswordHash           = LdapPasswordHash;
            config.Owner                      = owner;
            config.ShowBeforeSign             = showBeforeSign;
            config.AdditionalParamsAsDictionary = additionalParams;
            config.XsltPath                   = xsltPath;
            config.XsltType                   = xsltType;
            
            // A ResponseException from CreateQuery reaches the caller. ErrCode and ErrString are
            // filled only from a returned response.
            Response response = CreateQuery(config);
            ErrCode = response.ExC;
            ErrString = response.ExT;
            return response.resp;
        }

        /// <summary>
        /// Druhá komunikační metoda - vytvořený dotaz odešle mailem přes SMTP server z uživatelského nastavení.
        /// </summary>
        public string ComunicateMail(
                    string MailTo, string MailFrom, string Subject, ref string srvInput, string srvCert, string processType, int srvAut, string uidPath,
                    string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType,
                    IWin32Window owner, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString)
        {
            // Creates the query and mails it as the message body; nothing goes to a server.
            CommunicateConfiguration config = new CommunicateConfiguration();
            config.SrvInput                   = srvInput;
            config.SrvCert                    = srvCert;
            config.ProcessTypeAsString        = processType;
            config.SrvAut                     = srvAut;
            config.UidPath                    = uidPath;
            config.EnvelopeAsString           = Envelope;
            config.AppendIAAAsString          = Convert.ToString(appendIAA);
            config.SystemID                   = systemID;
            config.SecSignAsString            = secSign;
            config.SecCrypt                   = secCrypt;
            config.RegGUI                     = regGUI;
            config.UcsTypeAsString            = ucsType;
            config.Owner                      = owner;
            config.XsltPath                   = xsltPath;
            config.XsltType                   = xsltType;

            Response response;
            try {
                response = CreateQuery(config);
                // The SMTP address and port come from the user's vOKO.xml. An unset port is passed
                // as 0.
                IConfiguration settings = Configuration.Create();
                try {
                    using (SmtpClient smtp = new SmtpClient(settings.getSMTPaddress(), settings.getSMTPport()))
                    using (MailMessage mail = new MailMessage(MailFrom, MailTo, Subject, response.resp)) {
                        smtp.Send(mail);
                    }
                } catch (Exception e) {
                    // Any mail failure becomes XMail001, which keeps the created query with it.
                    throw new ResponseException("XMail001", e.Message, response.resp);
                }
            } catch (ResponseException re) {
                // Failures from query creation and from mailing both end here as a Response.
                response = new Response(re);
            }
            // srvInput receives the response body, which is the created query when mailing
            // succeeded.
            srvInput = response.resp;
            ErrCode = response.ExC;
            ErrString = response.ExT;
            return response.resp;
        }
        #endregion


        private T _FetchConfiguration<T>(string configUrl, string input, string proxyUrl, int proxyPort) {
            // Without a namespace argument, ns is null.
            return _FetchConfiguration<T>(configUrl, input, proxyUrl, proxyPort, null);
        }

        /// <summary>
        /// A single plain send fetches the configuration. Any code other than "0" becomes XConf001
        /// with the URL and the error text. Namespaces in the returned XML are ignored.
        /// </summary>
        private T _FetchConfigurationIgnoreNS<T>(string configUrl, string input, string proxyUrl, int proxyPort) {
            // simple single response
            SendConfiguration sendConf = new SendConfiguration();
            sendConf.SrvUrl = configUrl;
            sendConf.RegGUI = true;
            sendConf.ProxyURL = proxyUrl;
            sendConf.ProxyPort = proxyPort;

            Response response = Send(sendConf);
            if (response.ExC != "0") {
                // CHYBA:
                throw new ResponseException("XConf001", new List<string>(new string[]{ configUrl, response.ExT }));
            }
            return new Serializer<T>().DeserializeIgnoreNamespace(response.resp);
        }

        private T _FetchConfiguration<T>(string configUrl, string input, string proxyUrl, int proxyPort, string ns) {
            // simple single response
            SendConfiguration sendConf = new SendConfiguration();
            sendConf.SrvUrl = configUrl;
            sendConf.RegGUI = true;
            sendConf.ProxyURL = proxyUrl;
            sendConf.ProxyPort = proxyPort;

            Response response = Send(sendConf);
            // The exception carried by a failed response is rethrown so its original code
            // survives. XConf001 is used only when the response carries no exception.
            if (!response.IsOkResponse()) {
                if (response.Exception != null) {
                    throw response.Exception;
                } else {
                    // CHYBA:
                    throw new ResponseException("XConf001", new List<string>(new string[]{ configUrl, response.ExT }));
                }
            }

            // Deserialization errors other than ResponseException become XConf003 with the
            // exception message.
            try {
                return new Serializer<T>().Deserialize(response.resp, ns);
            } catch (ResponseException) {
                throw;
            } catch (Exception e) {
                throw new ResponseException("XConf003", e.Message);
            }
        }


        /// <summary>
        /// Only the first match is returned, trimmed, and no match gives null. The namespace
        /// manager defines no prefixes, so a prefixed expression fails. Any failure, including a
        /// null path, becomes XXP0001.
        /// </summary>
        private string _FindValue(XmlDocument doc, string xpath) {
            try {
                XPathNavigator nav = doc.CreateNavigator();
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
                XPathExpression expr = nav.Compile(xpath);
                expr.SetContext(nsmgr);
                XPathNodeIterator iterator = nav.Select(expr);
                if (iterator.MoveNext()) {
                    return iterator.Current.Value.Trim();
                }
            }catch{
                throw new ResponseException("XXP0001");
            }
            return null;
        }
    }
}
