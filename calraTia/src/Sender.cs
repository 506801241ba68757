/*
 * Sends one HTTP request described by a SendConfiguration and turns the reply or the failure into
 * a Response. Send wraps _Send, whose retry loop rebuilds the request through _GetRequest on every
 * pass. Each WebException goes to _ProcessErrorResponse, which either throws a ResponseException
 * that ends the send or changes state for the next pass: the proxy-authentication flag read by
 * _SetupProxy, the login and password in Params, or the client certificate. A reply that arrives
 * is parsed as XML and searched for service error elements or a SOAP fault.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace calraTia
{
    internal class Sender
    {
        /// <summary>
        /// Held by reference, so the login and password entered in the credential dialog are
        /// written back into the caller's configuration object.
        /// </summary>
        private SendConfiguration Params { get; set; }

        private X509Certificate __HttpsCertificate;
        /// <summary>
        /// Filled lazily from the store using the hash in Params.SrvUcer. While the search finds
        /// nothing, the field stays null and each new request searches again. The 403 branch
        /// replaces it with the certificate the user picks.
        /// </summary>
        private X509Certificate _HttpsCertificate
        {
            get
            {
                if (__HttpsCertificate == null)
                {
                    __HttpsCertificate = _FindCert(Params.SrvUcer);
                }
                return __HttpsCertificate;
            }
            set
            {
                __HttpsCertificate = value;
            }
        }



        /// <summary>
        /// Set after a proxy challenge. The next _SetupProxy call prompts for proxy credentials and
        /// then clears it, so one 407 leads to one prompt.
        /// </summary>
        private bool _ProxyAuthenticate = false;
        private bool _IsGetRequest()
        {
            return String.IsNullOrEmpty(Params.SrvInput);
        }

        /// <summary>
        /// Counts server login prompts. Prompts happen at counts 0, 1 and 2, so the fourth server
        /// challenge throws X900010 instead of prompting again.
        /// </summary>
        private int _PocetPokusuUPW = 0;
        /// <summary>
        /// Copied when the Sender is built, so later changes to the global flag do not affect this
        /// sender.
        /// </summary>
        private bool _ProxyBypass = SharedComState.ProxyBypass;

        public Sender(SendConfiguration sp)
        {
            this.Params = sp;
        }

        /// <summary>
        /// A ResponseException becomes a Response built from it, and any other exception becomes a
        /// Response with code X900099.
        /// </summary>
        public Response Send()
        {
            try
            {
                return _Send();
            }
            catch (ResponseException e)
            {
                return new Response(e);
            }
            catch (Exception)
            {
                return new Response("X900099");
            }
        }

        private Response _Send()
        {
            Response ret = new Response();
            // Checked before the loop so the caller gets X000001; otherwise building SrvUri would
            // fail and Send would report the generic X900099.
            if (string.IsNullOrEmpty(this.Params.SrvUrl))
            {

                throw new ResponseException("X000001");
            }
            string readData = "";

            HttpWebResponse response = null;

            string exc = null;
            string ert = null;

            XmlDocument xmlDoc = new XmlDocument();

            bool rep = true;
            // The loop runs up to five times: l goes 1..5, and rep becomes false once l exceeds
            // SEND_MAX_ATTEMPTS (3) before the fifth pass. WebException retries may prompt for
            // credentials or a certificate between passes.
            int l = 0;
            while (rep)
            {
                if (l > Constants.SEND_MAX_ATTEMPTS) rep = false;
                l++;

                HttpWebRequest request = null;
                try
                {
                    // A fresh request is built on each pass so that credentials, certificate and
                    // proxy changes made after the previous failure take effect. The POST body is
                    // also written here, so a send failure surfaces as a WebException as well.
                    request = _GetRequest();
                    response = request.GetResponse() as HttpWebResponse;

                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    readData = reader.ReadToEnd();
                    // A GET reply skips parsing and fault detection, and is returned as ok with no
                    // description.
                    if (_IsGetRequest())
                    {
                        return new Response(readData, "0", null);
                    }

                    try
                    {
                        // A reply that is not well-formed XML ends the send with X990001 and the
                        // raw text, without a retry.
                        xmlDoc.LoadXml(readData);
                        ret.SetOkResponse(readData);
                    }
                    catch (Exception)
                    {
                        throw new ResponseException("X990001", null, readData);
                    }
                    // Only a successfully parsed reply ends the loop; an earlier pass's WebException
                    // no longer counts, so only an Error or Fault in this reply sets exc and ert below.
                    exc = null;
                    ert = null;
                    rep = false;
                }
                catch (WebException ex)
                {
                    // Either throws a ResponseException, which leaves the loop at once, or returns
                    // after adjusting state so that the next pass can retry.
                    _ProcessErrorResponse(request, ex);
                    exc = "X910042";
                    ert = "Nespecifikovaná chyba při získávání odpovědi.";
                }
                catch (ResponseException)
                {
                    throw;
                }
                finally
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }


            // Without a parsed reply, the loop ends only after the attempt limit is passed, so an
            // empty document here means every pass failed.
            if (l > Constants.SEND_MAX_ATTEMPTS)
            {
                if (xmlDoc == null || string.IsNullOrEmpty(xmlDoc.OuterXml))
                {
                    throw new ResponseException("X910098");
                }
            }

            // Error elements are matched by local name in either of two service namespaces. When
            // one is present, the code reads ErrorCode and ErrorDescription under a SOAP detail
            // element. If no ErrorCode is found there, exc stays null and the reply is returned as
            // ok.
            XmlNodeList nodeList = xmlDoc.SelectNodes("//*[local-name()='Error' and (namespace-uri()='http://vOKOserver/vOKO/XSD/vOKO/v0100' or namespace-uri()='http://www.pds.eu/vOKO/v0200')]");
            if (nodeList.Count > 0)
            {
                nodeList = xmlDoc.SelectNodes("//*[local-name()='detail']/*[local-name()='Error' and (namespace-uri()='http://vOKOserver/vOKO/XSD/vOKO/v0100' or namespace-uri()='http://www.pds.eu/vOKO/v0200')]/*[local-name()='ErrorCode' and (namespace-uri()='http://vOKOserver/vOKO/XSD/vOKO/v0100' or namespace-uri()='http://www.pds.eu/vOKO/v0200')]");
                if (nodeList.Count > 0)
                {
                    exc = nodeList[0].InnerText.Trim();
                }

                nodeList = xmlDoc.SelectNodes("//*[local-name()='detail']/*[local-name()='Error' and (namespace-uri()='http://vOKOserver/vOKO/XSD/vOKO/v0100' or namespace-uri()='http://www.pds.eu/vOKO/v0200')]/*[local-name()='ErrorDescription' and (namespace-uri()='http://vOKOserver/vOKO/XSD/vOKO/v0100' or namespace-uri()='http://www.pds.eu/vOKO/v0200')]");
                if (nodeList.Count > 0)
                {
                    ert = nodeList[0].InnerText.Trim();
                }
            }
            else
            {
                // Without a service Error element, a SOAP Fault in any namespace supplies
                // faultcode and faultstring, and these are not trimmed.
                nodeList = xmlDoc.SelectNodes("//*[local-name()='Fault']");
                if (nodeList.Count > 0)
                {
                    nodeList = xmlDoc.SelectNodes("//*[local-name()='faultcode']");
                    if (nodeList.Count > 0)
                    {
                        exc = nodeList[0].InnerText;
                    }

                    nodeList = xmlDoc.SelectNodes("//*[local-name()='faultstring']");
                    if (nodeList.Count > 0)
                    {
                        ert = nodeList[0].InnerText;
                    }
                }
            }
            // A description that comes without a code is dropped, and the ok response is returned.
            if (exc != null)
            {
                return new Response(xmlDoc.OuterXml, exc, ert);
            }
            return ret;
        }

        private HttpWebRequest _GetRequest()
        {
            // Keep-alive is off, so the connection is closed after each reply.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Params.SrvUri);
            request.KeepAlive = false;
            this._SetupProxy(request);
            // Rebuilt from Params on every pass, so a login entered on an earlier pass is used
            // here.
            request.Credentials = this.Params.NetworkCredential;
            if (this._HttpsCertificate != null)
            {
                request.ClientCertificates.Add(this._HttpsCertificate);
            }
            request.ContentType = "text/xml;";
            // Five minutes.
            request.Timeout = Constants.REQUEST_TIMEOUT;
            if (this._IsGetRequest())
            {
                request.Method = "GET";
            }
            else
            {
                if (!string.IsNullOrEmpty(Params.SOAPAction))
                {
                    request.Headers.Add("SOAPAction", Params.SOAPAction);
                }
                request.Method = "POST";
                // WriteLine adds a line break after the input.
                StreamWriter writer = new StreamWriter(request.GetRequestStream());
                writer.WriteLine(this.Params.SrvInput);
                writer.Close();
            }
            return request;
        }


        /// <summary>
        /// Classifies a failed request. The branches are tried in order, so a proxy challenge takes
        /// precedence over a server challenge, and the server challenge takes precedence over the
        /// 403 case.
        /// </summary>
        private void _ProcessErrorResponse(HttpWebRequest req, WebException ex)
        {
            string s = null;
            string Login = this.Params.SrvLogin;
            string Password = this.Params.SrvPwd;
            bool tryProxyBypass = this._ProxyBypass;

            HttpWebResponse response = null;
            try
            {
                // The error body is read first so that every ResponseException below can carry it.
                // When the exception has no response, this read fails and the outer catch throws
                // X100142.
                response = (HttpWebResponse)ex.Response;
                StreamReader reader = new StreamReader(response.GetResponseStream());
                s = reader.ReadToEnd();
                string wa = null;
                string pa = null;

                try
                {
                    wa = ex.Response.Headers.Get("WWW-Authenticate");
                }
                catch { }
                try
                {
                    pa = ex.Response.Headers.Get("Proxy-Authenticate");
                }
                catch { }

                // Matched by a Proxy-Authenticate header or by "407" anywhere in the message.
                // Nothing is thrown, so the loop retries and _SetupProxy prompts.
                if (pa != null || ex.Message.IndexOf("407") >= 0)
                {
                    this._ProxyAuthenticate = true;
                }
                else if (!tryProxyBypass && (ex.Status == WebExceptionStatus.ProxyNameResolutionFailure ||
                    (ex.Status == WebExceptionStatus.ConnectFailure && req != null && req.Proxy != null &&
                    ((req.Proxy is WebProxy && ((WebProxy)req.Proxy).Address != null) ||
                    req.Proxy.GetProxy(this.Params.SrvUri).AbsoluteUri != this.Params.SrvUri.AbsoluteUri))))
                {
                    // A proxy name resolution failure, or a connect failure through an explicit
                    // proxy address or a system proxy that maps the URI elsewhere, is absorbed so
                    // the loop retries.
                    tryProxyBypass = true;
                }
                else if (wa != null)
                {
                    // With GUI allowed, the answer is stored in Params and in the shared cache for
                    // this URI. Without GUI, the send ends with X900001.
                    if (this.Params.RegGUI)
                    {
                        if (this._PocetPokusuUPW > 2)
                        {
                            throw new ResponseException("X900010", null, s);
                        }

                        CredentialsDialog d = new CredentialsDialog();
                        d.credo(ref Login, ref Password, this.Params.Owner);
                        d.Close();
                        this.Params.SrvLogin = Login;
                        this.Params.SrvPwd = Password;

                        if (Login == null)
                        {
                            throw new ResponseException("X900010", null, s);
                        }
                        this._PocetPokusuUPW++;
                        SharedComState.SetCredential(Login, Password, null, this.Params.SrvUri);
                    }
                    else
                    {
                        throw new ResponseException("X900001", null, s);
                    }
                }
                else if (ex.Message == "The request failed with HTTP status 403: Forbidden." || ex.Message == "Požadavek se nezdařil se stavem HTTP 403: Forbidden.")
                {
                    // A 403 is recognised only by an exact English or Czech message. The selected
                    // certificate hash is cached as the credential's domain, and the certificate
                    // is used by the next request. A null selection throws code "0".
                    if (this.Params.RegGUI)
                    {
                        string cert = null;
                        string keyPass = null;
                        CertSelect d = new CertSelect();
                        d.select(ref cert, null, false, ref keyPass, this.Params.Owner);
                        SharedComState.SetCredential(Login, Password, cert, this.Params.SrvUri);

                        if (cert == null)
                        {
                            throw new ResponseException("0");
                        }

                        this._HttpsCertificate = _FindCert(cert);
                    }
                    else
                    {
                        throw new ResponseException("X9000010" ,null, s);
                    }
                }
                else if (ex.Message == "The underlying connection was closed: Unable to connect to the remote server.")
                {
                    throw new ResponseException("X8000001" ,null, s);
                }
                else if (ex.Message == "Non-negative number required.\r\nParameter name: byteCount")
                {
                    // bez tohoto vyjimky proxy autentifikace v Mono nefungovala.
                    // V MS toto nepotrebuje.
                }
                else
                {
                    // Any other failure ends the send with X100142, carrying the exception message
                    // and the reply body.
                    throw new ResponseException("X100142", ex.Message, s);
                }
            }
            catch (ResponseException)
            {
                throw;
            }
            catch
            {
                throw new ResponseException("X100142", "Chyba: " + ex.Message, s);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }


        /// <summary>
        /// Uses the configured proxy when one is given. Otherwise it connects directly when bypass
        /// is on, or else keeps the request's default proxy.
        /// </summary>
        private void _SetupProxy(HttpWebRequest req)
        {
            if (!String.IsNullOrEmpty(Params.ProxyURL))
            {
                WebProxy myProxy = new WebProxy(Params.ProxyURL, Params.ProxyPort.HasValue ? Params.ProxyPort.Value : 0);
                NetworkCredential myNetworkCredential = new NetworkCredential();
                try
                {
                    // A failed cache lookup is ignored, and the empty credential created above
                    // stays in place.
                    myNetworkCredential = SharedComState._CredentialCache.GetCredential(Params.ProxyUri, "NTLM");
                }
                catch
                {
                }
                if (myNetworkCredential != null)
                    myProxy.Credentials = myNetworkCredential;

                // On cancel, the send ends with X111111. Otherwise the cached NTLM entry for the
                // proxy is replaced, so later requests and other senders reuse it.
                if (this._ProxyAuthenticate)
                {
                    String Login = null;
                    String Password = null;
                    CredentialsDialog d = new CredentialsDialog();
                    d.credo(ref Login, ref Password, "Zadejte prosím jméno a heslo pro připojení k proxy.", Params.Owner);
                    if (d.DialogResult == DialogResult.Cancel)
                    {
                        throw new ResponseException("X111111");
                    }
                    d.Close();
                    SharedComState._CredentialCache.Remove(Params.ProxyUri, "NTLM");
                    SharedComState._CredentialCache.Add(Params.ProxyUri, "NTLM", new NetworkCredential(Login, Password));
                    myNetworkCredential = new NetworkCredential(Login, Password);
                    myProxy.Credentials = myNetworkCredential;
                }
                this._ProxyAuthenticate = false;
                req.Proxy = myProxy;
            }
            else if (_ProxyBypass)
            {
                // An empty WebProxy has no address, so the request goes to the server without the
                // system proxy.
                req.Proxy = new WebProxy();
            }
        }

        /// <summary>
        /// Accepts the hash either as given or with its two-character pairs reversed. An empty id
        /// returns null without opening the store. Any store failure ends the send with X100007E.
        /// </summary>
        private X509Certificate _FindCert(string certId)
        {
            X509Certificate clientCertificate = null;

            if (!String.IsNullOrEmpty(certId))
            {

                try
                {
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    X509CertificateCollection certCol = store.Certificates;

                    foreach (X509Certificate cert in certCol)
                    {
                        if (cert.GetCertHashString() == certId)
                        {
                            clientCertificate = cert;
                            break;
                        }

                        if (cert.GetCertHashString() == _ReverseOrder(certId))
                        {
                            clientCertificate = cert;
                            break;
                        }
                    }

                    store.Close();
                }
                catch (Exception ex)
                {
                    throw new ResponseException("X100007E", ex.Message);
                }
            }

            return clientCertificate;
        }

        /// <summary>
        /// Reverses the order of two-character groups. For example, "A1B2C3" becomes "C3B2A1": i=3
        /// takes indexes 4 and 5, then i=2 takes 2 and 3, then i=1 takes 0 and 1. An odd trailing
        /// character is dropped.
        /// </summary>
        private string _ReverseOrder(string serCis)
        {
            if (serCis == null)
            {
                return null;
            }
            string retSer = "";
            for (int i = serCis.Length / 2; i > 0; i--)
            {
                retSer += serCis[i * 2 - 2];
                retSer += serCis[i * 2 - 1];
            }
            return retSer;
        }
    }
}
