/*
 * Loads per-user settings from vOKO.xml and exposes them through getter and setter pairs. Create
 * reads the file at configPath(true). On any load failure it substitutes an empty vOKOINI root, so
 * an absent or unreadable file yields an object whose fields are all null. XmlSerializer maps the
 * proxyAddress, proxyPort, smtpAddress and smtpPort elements onto the fields. The port getters
 * turn a missing value into 0, the DoNotShowBeforeSign setting comes from the registry rather than
 * the file, and the obsolete getters return fixed values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Třída pro konfiguraci.
    /// </summary>
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Deprecated
        /// </summary>
        public string UCSfilePath;

        /// <summary>
        /// Uri proxy serveru.
        /// </summary>
        [System.Xml.Serialization.XmlElement("proxyAddress")]
        public string ProxyUri;

        /// <summary>
        /// Port proxy serveru.
        /// </summary>
        [System.Xml.Serialization.XmlElement("proxyPort")]
        public Nullable<int> ProxyPort;

        /// <summary>
        /// IP adresa serveru pro odesílání mailu.
        /// </summary>
        [System.Xml.Serialization.XmlElement("smtpAddress")]
        public string SmtpAddress;

        /// <summary>
        /// Port serveru pro odesílání mailu.
        /// </summary>
        [System.Xml.Serialization.XmlElement("smtpPort")]
        public Nullable<int> SmtpPort;

        /// <summary>
        /// Zda serializovat atribut <see cref="ProxyPort"/>.
        /// </summary>
        /// <returns>true pokud serializovat.</returns>
        public bool ShouldSerializeProxyPort() {
            // XmlSerializer finds this method by its name. A null port is then left out of the
            // serialized output.
            return this.ProxyPort.HasValue;
        }

        /// <summary>
        /// Zda serializovat atribut <see cref="SmtpPort"/>.
        /// </summary>
        /// <returns>true pokud serializovat.</returns>
        public bool ShouldSerializeSmtpPort() {
            return this.SmtpPort.HasValue;
        }

        public Configuration() {
        }

        public static Configuration Create() {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try {
                // Any load failure, whether a missing file, a missing folder or malformed XML,
                // falls into the catch below.
                string file = configPath(true);
                doc.Load(file);
            }
            catch(Exception) {
                // The empty root carries the namespace the serializer expects, so deserializing it
                // succeeds and yields default fields.
                XmlNode n = doc.CreateElement("vOKO:vOKOINI", Constants.CONFIG_NAMESPACE_V1);
                doc.AppendChild(n);
                // Creating the folder first lets the Save below succeed on a first run, when the
                // settings folder does not exist yet.
                if (!Directory.Exists(Configuration.configPath(false))) {
                    Directory.CreateDirectory(Configuration.configPath(false));
                }
                // An existing file that cannot be read is left as it is.
                if (!File.Exists(Configuration.configPath(true))) doc.Save(Configuration.configPath(true));
            }

            // The root name and namespace must match the document's root element. A different root
            // makes Deserialize throw InvalidOperationException.
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration), null, new Type[0], new XmlRootAttribute("vOKOINI"), Constants.CONFIG_NAMESPACE_V1);
            return (Configuration)serializer.Deserialize(new XmlNodeReader(doc));
        }

        public string getProxyAddress() {
            return this.ProxyUri;
        }

        public void setProxyAddress(string proxyAddr) {
            this.ProxyUri = proxyAddr;
        }

        public int getProxyPort() {
            if (!this.ProxyPort.HasValue) {
                // An absent proxyPort reads as 0, which cannot be told apart from an explicit 0 in
                // the file.
                return 0;
            }
            return this.ProxyPort.Value;
        }

        public void setProxyPort(int proxyPort) {
            // This changes only this object, and nothing in this class writes settings back to
            // disk.
            this.ProxyPort = proxyPort;
        }

        public int getDoNotShowBeforeSign() {
            // The value is read from the registry on every call, independent of the XML file.
            VokoRegistry registry = new VokoRegistry();
            return registry.DoNotShowBeforeSign;
        }

        [Obsolete]
        public string getUCSfilePath() {
            return this.UCSfilePath;
        }

        [Obsolete]
        public bool setUCSfilePath(string path) {
            this.UCSfilePath = path;
            return true;
        }

        public string getSMTPaddress() {
            return this.SmtpAddress;
        }

        public int getSMTPport() {
            if (!this.SmtpPort.HasValue) {
                // As with the proxy port, an absent smtpPort reads as 0.
                return 0;
            }
            return this.SmtpPort.Value;
        }

        [Obsolete]
        public string getUIDKeyType() {
            return null;
        }

        [Obsolete]
        public string getAutoSavePath() {
            return null;
        }

        [Obsolete]
        public bool getUIDgenPaths(string systemID, ref string[,] systemPaths) {
            // This always reports failure and leaves systemPaths unchanged.
            return false;
        }

        public static string configPath(bool incl_file) {
            string envVar      = @"%APPDATA%";
            // jméno adresáře, kde je cesta k uživatelskému nastavení
            string defSettingsDir = Environment.ExpandEnvironmentVariables(envVar);
            // ExpandEnvironmentVariables leaves an undefined variable as literal text, so equality
            // means APPDATA is not set.
            if (defSettingsDir == envVar) {
                // no path...
                defSettingsDir = Application.StartupPath;
            } else {
                // With APPDATA set to C:\Roaming this gives C:\Roaming\vOKO, or
                // C:\Roaming\vOKO\vOKO.xml when incl_file is true. The startup-directory fallback
                // has no vOKO subfolder.
                defSettingsDir = defSettingsDir + @"\vOKO";
            }
            if (incl_file) {
                defSettingsDir = defSettingsDir + @"\vOKO.xml";
            }
            return defSettingsDir;
        }

        public static string configPath(bool WithFile, string FileName) {
            if(WithFile && FileName == null)
            {
                FileName = @"vOKO.xml";
            }
            else if(!WithFile)
            {
                // Unlike configPath(bool), a false WithFile still yields a trailing backslash,
                // because the null name concatenates as empty: C:\Roaming\vOKO\ rather than
                // C:\Roaming\vOKO.
                FileName = null;
            }
            string envVar      = @"%APPDATA%";
            // jméno adresáře, kde je cesta k uživatelskému nastavení
            string strUserXMLSettingsDoc = Environment.ExpandEnvironmentVariables(envVar);
            // When APPDATA is unset, the file sits directly in the startup directory, matching the
            // other overload.
            if (strUserXMLSettingsDoc == envVar) {
                // no path...
                strUserXMLSettingsDoc = Application.StartupPath + @"\" + FileName;
            } else {
                strUserXMLSettingsDoc = strUserXMLSettingsDoc + @"\vOKO\" + FileName;
            }
            return strUserXMLSettingsDoc;
        }
    }
}
