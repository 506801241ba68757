using System;

namespace calraTia
{    
    /// <summary>
    /// Rozhraní pro konfigurační třídy
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Get proxy server address.
        /// </summary>
        string getProxyAddress();

        /// <summary>
        /// Set proxy server address. 
        /// </summary>
        /// <param name="proxyAddr">string</param>
        void setProxyAddress(string proxyAddr);

        /// <summary>
        /// Get proxy server port.
        /// </summary>
        int getProxyPort();

        /// <summary>
        /// Set proxy server port.
        /// </summary>
        /// <param name="proxyPort">integer</param>
        void setProxyPort(int proxyPort);

        /// <summary>
        /// Get do not show before sign dialog choice.
        /// </summary>
        int getDoNotShowBeforeSign();
    
        /// <summary>
        /// Vrací cestu k umístění UCS souboru pro povolené službyI. Nepodporováno v 5.2.10.6+
        /// </summary>
        string getUCSfilePath();

        /// <summary>
        /// Nastavuje umístění UCS souboru pro povolené služby. Nepodporováno v 5.2.10.6+
        /// </summary>
        /// <param name="path">Cesta k UCS souboru.</param>
        [Obsolete("Odebráno ve verzi 5.2.10.6.")]
        bool setUCSfilePath(string path);

        /// <summary>
        /// Vrací povolený algoritmus pro vygenerování unikátního klíče dokumentu. Nepodporováno v 5.2.10.6+
        /// </summary>
        [Obsolete("Odebráno ve verzi 5.2.10.6.")]
        string getUIDKeyType();

        /// <summary>
        /// Vrací informaci o serveru a jeho portu pro odesílání mailů. 
        /// </summary>
        string getSMTPaddress();        

        /// <summary>
        /// Vrací informaci o portu na serveru pro odesílání mailů.
        /// </summary>
        int getSMTPport();

        /// <summary>
        /// Vrací povolenou cestu pro uložení podepsaného dotazu s určeným otiskem certifikátu. Metoda je odstraňována od verze 5.2.10.
        /// </summary>
        [Obsolete("Od verze 5.2.10.6. je metoda zastaralá.")]
        string getAutoSavePath();

        /// <summary>
        /// Vrací hodnoty systemID a cesty pro výstupy (ucs, xml, pdf).
        /// </summary>
        [Obsolete("Od verze 5.2.10.6. je metoda deprecated, vrací false a do referenčních proměnných nezapisuje nic")]
        bool getUIDgenPaths(string systemID, ref string[,] systemPaths);
    }


}
