using System;
using System.Windows.Forms;
using System.Net;

namespace calraTia
{	
    /// <summary>
    /// Konfigurace komunikace pro odesílání dotazů serverům.
    /// </summary>
    public class SendConfiguration 
    {
        /// <summary>
        /// URL adresa adresovaného serveru.
        /// </summary>
        public String SrvUrl { get; set; }
        /// <summary>
        /// Odesílaný požadavek serveru.
        /// </summary>
        public String SrvInput { get; set; }
        /// <summary>
        /// Certifikát klienta (pro autentifikaci).
        /// </summary>
        public String SrvUcer { get; set; }
        /// <summary>
        /// SOAPAction.
        /// </summary>
        public String SOAPAction { get; set; }
        /// <summary>
        /// Login uživatele.
        /// </summary>
        public String SrvLogin { get; set; }
        /// <summary>
        /// Heslo uživatele.
        /// </summary>
        public String SrvPwd { get; set; }
        /// <summary>
        /// Příznak, zda může komunikace zobrazovat GUI okna.
        /// </summary>
        public Boolean RegGUI { get; set; }
        /// <summary>
        /// Rodičovské okno (pro zobrazovaná okna).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IWin32Window Owner { get; set; }
        /// <summary>
        /// URL adresa pro proxy server.
        /// </summary>
        public String ProxyURL { get; set; }
        /// <summary>
        /// Port proxy serveru.
        /// </summary>
        public Int32? ProxyPort { get; set; }

        /// <summary>
        /// Each access parses SrvUrl again, which throws if it is null or malformed.
        /// </summary>
        public Uri SrvUri { get { return new Uri(this.SrvUrl); } }
        public Uri ProxyUri { get { return new Uri("http://" + ProxyURL + ":" + ProxyPort); } }
        /// <summary>
        /// Each access returns a new object from the current SrvLogin and SrvPwd, so prompt updates
        /// apply on the next request.
        /// </summary>
        public NetworkCredential NetworkCredential { get { return new NetworkCredential(this.SrvLogin, this.SrvPwd); } }
    }
}
