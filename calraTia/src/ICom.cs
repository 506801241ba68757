using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace calraTia
{
    /// <summary>
    /// Domyslo nepoužitý
    /// </summary>
    [ComVisible(true)]
    [Guid("208f30c6-4732-4acd-8f69-780d2df188b9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICom
    {
        /// <summary>
        /// Zobrazí okno s možností upravit identitu k určenému systemID.
        /// </summary>
        /// <param name="systemId">Klíč systemID v HKCU</param>
        void EditIdentity(string systemId);

        /// <summary>
        /// Komunikace se serverem s použitím nastavení configXml (cesta ke konfiguračnímu souboru).
        /// </summary>
        /// <param name="configXml">XML s konfigurací komunikace.</param>
        /// <param name="inputXml">Vstup pro komunikaci.</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response Communicate(string configXml, string inputXml);


        /// <summary>
        /// Komunikace se serverem s použitím nastavení z configXml (cesta ke konfiguračnímu souboru), proxyCongi (cestu ke konfiguračnímu souboru) a určeným inputXml.
        /// </summary>
        /// <param name="configXml">XML s konfigurací komunikace.</param>
        /// <param name="inputXml">Vstup pro komunikaci.</param> 
        /// <param name="proxyConfigXml">XML s proxy konfigurací.</param> 
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response Communicate(string configXml, string inputXml, string proxyConfigXml);

        /// <summary>
        /// Komunikace se serverem s použitím vstupní konfigurace (třídy CommunicateConfiguration) a určeným inputXml.
        /// </summary>
        /// <param name="config">Instance třídy CommunicationConfiguration.</param>
        /// <param name="inputXml">Vstup pro komunikaci.</param> 
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response Communicate(CommunicateConfiguration config, string inputXml);


        /// <summary>
        /// Komunikace se serverem s použitím vstupní konfigurace (třídy CommunicateConfiguration), určeným inputXml a informacemi o proxy.
        /// </summary>
        /// <param name="config">Instance třídy CommunicationConfiguration.</param>
        /// <param name="inputXml">Vstup pro komunikaci.</param>
        /// <param name="proxyConfig">Instance třídy ProxyConfig.</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response Communicate(CommunicateConfiguration config, string inputXml, ProxyConfiguration proxyConfig);
        
        /// <summary>
        /// Uni -> Univerzální komunikace
        /// </summary>
        /// <param name="configUrl">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="inputXml">XML vstup pro komunikaci</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response ComunicateUni(string configUrl, string inputXml);


        /// <summary>
        /// Uni -> Univerzální komunikace s parametry Proxy
        /// </summary>
        /// <param name="configUrl">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="inputXml">XML vstup pro komunikaci</param>
        /// <param name="proxyUri">Adresa proxy serveru (http://)</param>
        /// <param name="proxyPort">Port na proxy serveru</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response ComunicateUni(string configUrl, string inputXml, string proxyUri, int proxyPort);

        /// <summary>
        /// S -> Kompletní přepis komunikační metody o 7 parametrech
        /// </summary>
        /// <param name="configUrl">Cesta na konfiguraci v URL (http(s)://).</param>
        /// <param name="srvInput">XML vstup pro komunikaci.</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response ComunicateS(string configUrl, string srvInput);


        /// <summary>
        /// S -> Kompletní přepis komunikační metody o 7 parametrech s parametry Proxy.
        /// </summary>
        /// <param name="configUrl">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="srvInput">XML vstup pro komunikaci</param>
        /// <param name="proxyUri">Adresa proxy serveru (včetně http(s)://)</param>
        /// <param name="proxyPort">Port na proxy serveru</param>
        /// <returns>vrací objekt Response, v němž se nachází výsledek komunikace vůči serveru.</returns>
        Response ComunicateS(string configUrl, string srvInput, string proxyUri, int proxyPort);

        /// <summary>
        /// DEPRECATED // Zruší se v nové verzi
        /// </summary>
        Response Comunicate(string srvURL, string srvInput, string srvCert, string srvAut, string srvUcer, string uidPath, string Envelope, string appendIAA, string systemID, string secSign, string secCrypt, string regGUI, string ucsType, string xsltType, string xsltPath);


        /// <summary>
        /// Stará komunikační metoda. Bude odstraněna v budoucích verzích.
        /// </summary>
        /// <param name="srvURL">Cesta PKCS10 vstupu (URL)</param>
        /// <param name="srvInput">Soubor podepisovaného XML vstupu</param>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSign">Typ podpisu</param>
        /// <param name="secCrypt">Šifrování</param>
        /// <param name="regGUI">Příznak pro zobrazení okna</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifikátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifikátu LDAP.</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Comunicate(string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, System.Windows.Forms.IWin32Window owner, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="srvInput">Soubor podepisovaného XML vstupu</param>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSign">Typ podpisu</param>
        /// <param name="secCrypt">Šifrování</param>
        /// <param name="regGUI">Příznak pro zobrazení okna</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifikátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifikátu LDAP.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="proxyUri">Proxy adresa.</param>
        /// <param name="proxyPort">Příznak portu proxy serveru.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Comunicate(string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, string xsltType, string xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="srvInput">Soubor podepisovaného XML vstupu</param>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSign">Typ podpisu</param>
        /// <param name="secCrypt">Šifrování</param>
        /// <param name="regGUI">Příznak pro zobrazení okna</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifikátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifikátu LDAP.</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="proxyUri">Proxy adresa.</param>
        /// <param name="proxyPort">Příznak portu proxy serveru.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Comunicate(string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, System.Windows.Forms.IWin32Window owner, string xsltType, string xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="srvInput">Soubor podepisovaného XML vstupu</param>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSign">Typ podpisu</param>
        /// <param name="secCrypt">Šifrování</param>
        /// <param name="regGUI">Příznak pro zobrazení okna</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifikátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifikátu LDAP.</param>
        /// <param name="showBeforeSign">Zobrazit dialog výběru certifikátu před podpisem.</param>
        /// <param name="additionalParams">Dodatečné parametry pro srvInput.</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="proxyUri">Proxy adresa.</param>
        /// <param name="proxyPort">Příznak portu proxy serveru.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Comunicate(string srvURL, ref string srvInput, string addFiles, string srvCert, string processType, int srvAut, string srvLogin, string srvPwd, string srvUcer, string uidPath, string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, System.Windows.Forms.IWin32Window owner, bool? showBeforeSign, Dictionary<string, string> additionalParams, string xsltType, string xsltPath, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString);    

        /// <summary>
        /// Druhá komunikační metoda
        /// </summary>
        /// <param name="MailTo">Mail adresáta</param>
        /// <param name="MailFrom">Mail odesílatele</param>
        /// <param name="Subject">Předmět mailu</param>
        /// <param name="srvInput">Soubor podepisovaného XML vstupu</param>
        /// <param name="srvCert">Cesta PKCS10 vstupu</param>
        /// <param name="processType">Typ stránky</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSign">Typ podpisu</param>
        /// <param name="secCrypt">Šifrování</param>
        /// <param name="regGUI">Příznak pro zobrazení okna</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string ComunicateMail(string MailTo, string MailFrom, string Subject, ref string srvInput, string srvCert, string processType, int srvAut, string uidPath, string Envelope, int appendIAA, string systemID, string secSign, bool secCrypt, bool regGUI, string ucsType, System.Windows.Forms.IWin32Window owner, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Třetí komunikační metoda
        /// </summary>
        Response CreateQuery(CommunicateConfiguration config);

        /// <summary>
        /// Vytvoření podepsaného dotazu
        /// </summary>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>		
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSignText">OID řetězec</param>
        /// <param name="regGUI">Příznak Okna configu</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifikátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifikátu LDAP.</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <returns>Podepsaný XML dokument</returns>
        string vytvorDotaz(ref string srvInput, string addFiles, string guidGenURL, string srvCrt, string processType, int srvAut, string uidPath, string Envelope, int appendIAA, string systemID, string secSignText, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, System.Windows.Forms.IWin32Window owner, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Vytvoření podepsaného dotazu
        /// </summary>
        /// <param name="addFiles">Soubory vstupu</param>
        /// <param name="processType">Typ stránky</param>		
        /// <param name="uidPath">Cesta pro výstup</param>
        /// <param name="Envelope">Typ obálky</param>
        /// <param name="appendIAA">Typ doložky</param>
        /// <param name="systemID">Systemové ID</param>
        /// <param name="secSignText">OID řetězec</param>
        /// <param name="regGUI">Příznak Okna configu</param>
        /// <param name="ucsType">UCS typ</param>
        /// <param name="LdapPassword">Přístupové heslo k certifkátu LDAP.</param>
        /// <param name="LdapPasswordHash">HASH-kód přístupového hesla k certifkátu LDAP.</param>
        /// <param name="showBeforeSign">Zobrazit dialog výběru certifikátu před podpisem.</param>
        /// <param name="additionalParams">Dodatečné parametry pro srvInput.</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="xsltType">Typ vstupu z dynanmicky načtené xslt šablony</param>
        /// <param name="xsltPath">Cesta pro vstup z dynanmicky načtené xslt šablony</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        /// <returns>Podepsaný XML dokument</returns>
        string vytvorDotaz(ref string srvInput, string addFiles, string guidGenURL, string srvCert, string processType, int srvAut, string uidPath, string Envelope, int appendIAA, string systemID, string secSignText, bool secCrypt, bool regGUI, string ucsType, string LdapPassword, string LdapPasswordHash, System.Windows.Forms.IWin32Window owner, bool? showBeforeSign, Dictionary<string, string> additionalParams, string xsltType, string xsltPath, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Čtvrtá komunikační metoda
        /// </summary>
        Response Send(SendConfiguration conf);

        /// <summary>
        /// Pátá komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="Input">Soubor podepisovaného XML vstupu</param>
        /// <param name="SOAPAction">Vstup SOAPAction (volitelný parametr)</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="regGUI">Příznak Okna configu</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="proxyUri">Proxy adresa.</param>
        /// <param name="proxyPort">Port proxy serveru.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Odesli(string srvURL, ref string Input, string SOAPAction, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, System.Windows.Forms.IWin32Window owner, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Pátá komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="Input">Soubor podepisovaného XML vstupu</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="regGUI">Příznak Okna configu</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="proxyUri">Proxy adresa.</param>
        /// <param name="proxyPort">Port proxy serveru.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Odesli(string srvURL, ref string Input, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, System.Windows.Forms.IWin32Window owner, string proxyUri, int proxyPort, ref string ErrCode, ref string ErrString);

        /// <summary>
        /// Pátá komunikační metoda
        /// </summary>
        /// <param name="srvURL">Cesta na konfiguraci v URL (http(s)://)</param>
        /// <param name="Input">Soubor podepisovaného XML vstupu</param>
        /// <param name="srvUcer">Typ výsledku</param>
        /// <param name="srvAut">Autentifikační typ</param>
        /// <param name="srvLogin">Autentifikační jméno</param>
        /// <param name="srvPwd">Autentifikační heslo</param>
        /// <param name="regGUI">Příznak Okna configu</param>
        /// <param name="owner">Owner pro zobrazný dialog.</param>
        /// <param name="ErrCode">Návratový Kód</param>
        /// <param name="ErrString">Návratový řetězec</param>
        string Odesli(string srvURL, ref string Input, string srvUcer, int srvAut, string srvLogin, string srvPwd, bool regGUI, System.Windows.Forms.IWin32Window owner, ref string ErrCode, ref string ErrString);
    }
}
