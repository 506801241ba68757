/*
 * Console routines that try out the communication layer by hand: each builds an input, passes it
 * to Com or to the serializer, and prints the outcome. PdfTest and PdfTestLocal base64-encode a
 * local PDF into an XML fragment. PdfTest sends it with only a URL, while PdfTestLocal sends it
 * with a full CommunicateConfiguration. AddFilesTest builds a configuration with attached files
 * and deserializes a handwritten configuration document. SignTest signs a SOAP request with
 * QueryCreator and then sends the signed XML through Com.Send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
namespace calraTia
{
    public partial class Program
    {
        public static void PdfTest()
        {
            Com a = new Com();
            // The file is read and encoded through HelperClass before any request is built, so it
            // must exist at this path when the method runs.
            string pdf = new HelperClass().b64encode(@"C:\norvatec\test.pdf");
            string _url = "http://files.example/download/private/user/calraTia/config1.xml";
            // The payload is assembled by string concatenation rather than an XML writer. The
            // base64 text can be inserted unescaped because its characters need no escaping in
            // XML.
            string _input = "<tns:ReceiveSignedPdf xmlns:tns=\"Documents\"><tns:typ>AAA</tns:typ><tns:guid>aaa</tns:guid>";
            _input += "<tns:pdfInBase64>"+pdf+"</tns:pdfInBase64>";
            // The last piece closes the ReceiveSignedPdf element opened on the first line of the
            // payload, so the pieces must stay in this order.
            _input += "<tns:otisk>asdfg</tns:otisk>" +
"<tns:datumNabytiPM>14.5.2011.</tns:datumNabytiPM>" +
"<tns:datumVlozeniDolozky>15.6.2011</tns:datumVlozeniDolozky>" +
"<tns:osoba>Ing. Karel Zkouska</tns:osoba></tns:ReceiveSignedPdf>";
            // ComunicateUni takes only a target URL and the raw input, unlike Communicate below,
            // which takes every setting from a configuration object.
            Response r = a.ComunicateUni(_url, _input);
            Console.Write("Pokus:" + r.resp + " : " + r.ExT);
            // Waiting for Enter keeps the console open so the printed response can be read.
            Console.ReadLine();
        }



        public static void PdfTestLocal()
        {
            Com a = new Com();
            string pdf = new HelperClass().b64encode(@"C:\norvatec\test.pdf");
            // Requests a SOA envelope, PDF signing and processing, no IAA, and a time stamp from
            // the given service.
            CommunicateConfiguration cfg = new CommunicateConfiguration()
            {
            SrvUrl="http://localhost:49207/responser.ashx",
            Envelope=Envelope.SOA,
            AppendIAA=AppendIAA.NONE,
            SecSign=SecSign.PDF,
            ProcessType=ProcessType.PDF,
            AppendTimeStamp=true,
            TimeStampUrl=  "http://timestamping.edelweb.fr/service/tsp",
            DoNotShowXmlTxt=true
            };
            string _input = "<tns:ReceiveSignedPdf xmlns:tns=\"Documents\"><tns:typ>AAA</tns:typ><tns:guid>aaa</tns:guid>";
            _input += "<tns:pdfInBase64>" + pdf + "</tns:pdfInBase64>";
            _input += "<tns:otisk>asdfg</tns:otisk>" +
"<tns:datumNabytiPM>14.5.2011.</tns:datumNabytiPM>" +
"<tns:datumVlozeniDolozky>15.6.2011</tns:datumVlozeniDolozky>" +
"<tns:osoba>Ing. Karel Zkouska</tns:osoba></tns:ReceiveSignedPdf>";
            Response r = a.Communicate(cfg, _input);
            Console.Write("Pokus:" + r.resp + " : " + r.ExT);
            Console.ReadLine();
        }
        static void AddFilesTest()
        {
            AddFiles files = new AddFiles();

            // The two file lists are separate properties, so each one is created before files are
            // added to it.
            files.FilesVoko = new List<AddFile>();
            files.FilesVoko.Add(new AddFile()
            {
                Name = "testfile.jpg",
                Content = "Base64string"
            });
            files.FilesEspi = new List<AddFile>();
            files.FilesEspi.Add(new AddFile()
            {
                Name = "testfile2.jpg",
                Content = "Base64String2"
            });
            CommunicateConfiguration cfg = new CommunicateConfiguration()
            {
                SrvUrl = "http://test",
                AppendIAA = AppendIAA.SIMPLE,
                SecSign = SecSign.VOKO,
                AddFiles = files
            };
            Serializer<CommunicateConfiguration> s = new Serializer<CommunicateConfiguration>();

            // This serialized text is immediately replaced by the handwritten document below, so
            // Deserialize is fed that literal rather than the serializer's own output.
            string xmlInput = s.Serialize(cfg);
            // The literal mixes vOKO-prefixed File elements with unprefixed File elements in a
            // second default namespace inside the same AddFiles element.
            xmlInput = "<?xml version='1.0'?>\r\n" +
"<vOKO:Config xmlns:vOKO='http://vOKOserver/vOKO/XSD/vOKO/v0100'>\r\n" +
"  <vOKO:SrvUrl>http://test</vOKO:SrvUrl>\r\n" +
"  <vOKO:AddFiles>\r\n" +
"    <vOKO:File name='sracky.jpg'>Base64string</vOKO:File>\r\n" +
"    <File name='sracky2.jpg' xmlns='http://www.norvatec.eu/vOKO/v0200/eSPI'>Base64String2</File>\r\n" +
"    <vOKO:File name='sracky3.jpg'>Base64string3</vOKO:File>\r\n" +
"\t<File name='sracky2.jpg' xmlns='http://www.norvatec.eu/vOKO/v0200/eSPI'>Base64String2</File>\r\n" +
"  </vOKO:AddFiles>\r\n" +
"  <vOKO:AppendIAA>True</vOKO:AppendIAA>\r\n" +
"  <vOKO:SecSign>vOKO</vOKO:SecSign>\r\n" +
"</vOKO:Config>";
            // The namespace passed here is the one the vOKO prefix is bound to in the literal.
            s.Deserialize(xmlInput, "http://vOKOserver/vOKO/XSD/vOKO/v0100");
            Console.WriteLine(xmlInput);
        }


        static void SignTest()
        {

            Com c = new Com();
            // SrvInput carries a complete SOAP envelope, and QueryCreator works from this
            // configuration when it signs.
            CommunicateConfiguration cfg = new CommunicateConfiguration() { 
            
            SrvUrl="https://agri-test.example/ssl/nosso-app/EPO/WS/Online/vOKOsrv.aspx",
            SrvInput="<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><vOKO:Request vOKOid=\"LPI_HPB01F\" xmlns:vOKO=\"http://www.norvatec.eu/vOKO/v0200\"><vOKO:UIDkey/><vOKO:TimeStamp type=\"base\">2009-01-21T17:01:07.1234567+02:00</vOKO:TimeStamp><vOKO:AppInfo><vOKO:AppModule id=\"\" version=\"\"/></vOKO:AppInfo><vOKO:RequestHeader><vOKO:RequestID>Označení dotazu</vOKO:RequestID><vOKO:Subject subjectID=\"szrid_subjektu\">Název subjektu</vOKO:Subject><vOKO:RequestType code=\"\">textový popis dokumentu (nepovinné)</vOKO:RequestType></vOKO:RequestHeader><vOKO:RequestContent><lpi:Request xmlns:lpi=\"http://sitewell.cz/lpis/schemas/LPI_HPB01F\"><lpi:GETDATA>1</lpi:GETDATA><lpi:GETKNDATA>1</lpi:GETKNDATA><lpi:GETJENNOVYPB>1</lpi:GETJENNOVYPB><lpi:DATOD>2010-01-20</lpi:DATOD><lpi:DATDO>2011-07-08</lpi:DATDO></lpi:Request></vOKO:RequestContent></vOKO:Request></soapenv:Body></soapenv:Envelope>",
            SecSign=SecSign.VOKO512
            ,SrvCert="test.user"
            ,AppendIAA=AppendIAA.EXTENDED
            ,SystemID="vOKO"
            };
            QueryCreator qc = new QueryCreator(cfg);

            // The signed XmlDocument's OuterXml is both printed and reused as the body to send.
            XmlDocument xdoc = qc.Sign();
            Console.WriteLine(xdoc.OuterXml);
            // SendConfiguration holds only the URL and the already signed input, so no signing
            // settings are repeated for the send.
            SendConfiguration sc = new SendConfiguration() { SrvUrl = "https://agri-test.example/ssl/nosso-app/EPO/WS/Online/vOKOsrv.aspx", SrvInput = xdoc.OuterXml };
            Response r = c.Send(sc);
            Console.WriteLine(r.ExC + " " + r.ExT + " " + r.resp);
            Console.ReadLine();
        }
    }
}
