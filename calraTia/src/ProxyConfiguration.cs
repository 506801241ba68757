using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Configuration for name of HTTPS proxy server, etc
    /// </summary>
    public class ProxyConfiguration 
    {
        [XmlElement("proxyAddress")]
        public string ProxyUri;

        [XmlElement("proxyPort")]
        public int? ProxyPort;

        /// <summary>
        /// XmlSerializer calls this by naming convention, so proxyPort is left out of the XML when
        /// no port is set.
        /// </summary>
        public bool ShouldSerializeProxyPort()
        {
            return ProxyPort.HasValue;
        }

    }
}
