/*
 * Sends one XML request through Com and prints the reply, waiting for Enter before exiting. Main
 * runs only the send example. DeserializeTest, which turns an embedded configuration XML string
 * into a CommunicateConfiguration, is not called from Main.
 */
using System;
using Pds.Crypto;
using System.Xml.XPath;
using System.Security.Policy;
namespace calraTia
{
    public partial class Program
    {
        /// <summary>
        /// Example of usage class Com.
        /// Simple communication (sending-receiving).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            plainSend();
        }
        

        private static void plainSend()
        {
            Com com = new Com();
            // The whole request document is one verbatim string, so its doubled quotes are literal
            // quote characters in the XML.
            string req = @"<vOKO:Request vOKOid=""RCH_GCC01A"" xmlns:vOKO=""http://www.pds.eu/vOKO/v0200""><vOKO:UIDkey/><vOKO:RequestHeader><vOKO:RequestID>TESTER-test/2009/RCH_GCC01A</vOKO:RequestID><vOKO:Subject subjectID=""1234567890"" /></vOKO:RequestHeader><vOKO:RequestContent><ccv:REQUEST xmlns:ccv=""http://www.ccv.cz/RCH_GCC01A""><ccv:GETDATA>1</ccv:GETDATA></ccv:REQUEST></vOKO:RequestContent></vOKO:Request>";
            string srvUrl = "http://config.example/download/private/ax_inst_manual/configTssl.xml";
            // ComunicateUni gets the server URL and the request text. The returned Response
            // carries the reply in resp and two further fields, ExC and ExT, which are printed
            // after it.
            Response resp = com.ComunicateUni(srvUrl, req);
            Console.Write("\nOdpověd:" + resp.resp + "\n Chyba?: " + resp.ExC + ": " + resp.ExT);
            // ReadLine keeps the console window open until Enter is pressed.
            Console.ReadLine();
        }

        public static void DeserializeTest()
        {
            string xml = "<?xml version='1.0' encoding='UTF-8'?>\r\n<vOKO:Config xmlns:vOKO='http://vOKOserver/vOKO/XSD/vOKO/v0100'>\r\n<vOKO:mincalraTiaVersion>4.10.1.1</vOKO:mincalraTiaVersion>\r\n<vOKO:srvURL>http://localhost:49207/responser.ashx</vOKO:srvURL><!-- http://localhost/responser/responser.aspx   -->\r\n<vOKO:serviceName/>\r\n<vOKO:xsltPath/>\r\n<vOKO:xsltType/>\r\n<vOKO:envelopeType>SOAA</vOKO:envelopeType>\r\n<vOKO:appendIAA>0</vOKO:appendIAA>\r\n<vOKO:systemID/>\r\n<vOKO:secSign>PDF</vOKO:secSign>\r\n<vOKO:processType>PDF</vOKO:processType>\r\n<vOKO:AppendTimeStamp>1</vOKO:AppendTimeStamp>\r\n<vOKO:TimeStampUrl>http://timestamping.edelweb.fr/service/tsp</vOKO:TimeStampUrl>\r\n<vOKO:SignatureReason/>\r\n<vOKO:SOAPAction>Documents/ReceiveSignedPdf</vOKO:SOAPAction>\r\n<vOKO:DoNotShowXmlTxt>faLse</vOKO:DoNotShowXmlTxt>\r\n<vOKO:OldVersionMessage>Tato verze je zastaralá!</vOKO:OldVersionMessage>\r\n</vOKO:Config>";
            // The namespace argument is the same URI as the xmlns of the Config root element in
            // the string above.
            CommunicateConfiguration d = new Serializer<CommunicateConfiguration>().Deserialize(xml, "http://vOKOserver/vOKO/XSD/vOKO/v0100");
            d.SecCrypt = null;
        }
    }
}
