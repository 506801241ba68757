/*
 * Provides COM-visible helpers that send a request to a web service and return the response text.
 * One method fetches a URL with a plain HTTP GET through WebClient. The other two build a
 * CommunicateConfiguration for a multipart form data post with NTLMv2 signing, Win1250 encoding
 * and the farmer password. They pass it, with the XML request, to Com.Communicate and return the
 * response string. The second variant also hands back the response's error text and code.
 */
using System.Runtime.InteropServices;
using calraTia;

namespace VokoHook
{
    /// <summary>
    /// Marking the class ComVisible lets COM clients create it and call its public methods.
    /// </summary>
    [ComVisible(true)]
    public class VokoUtil
    {
        private int AMaxOdezva = 2000;

        // vyridi getovacku, nepotrebuje pro to COM
        public string ZpracovatPozadavek(string AText1, ref string AText2, bool APozadovatHeslo, ref int ErrNavratCode)
        {
            string vr = string.Empty;
            // The using block disposes the WebClient even when DownloadString throws; such
            // exceptions reach the caller uncaught.
            using (System.Net.WebClient webClient = new System.Net.WebClient())
            {
                vr = webClient.DownloadString(AText1);
                // The caller gets the same downloaded text through the ref parameter and the
                // return value.
                AText2 = vr;
            }
            return vr;
        }

        public string OdeslatPozadavek(string AUrlWebService, string AXmlPozadavek, bool APozadovatHeslo, string AHesloFarmar)
        {
            Com com = new Com();
            CommunicateConfiguration cc = new CommunicateConfiguration()
            {
                SrvUrl = AUrlWebService,
                SrvInput = AXmlPozadavek,
                ProcessType = ProcessType.DATA_POST,
                Envelope = Envelope.FORM_MULTIPART,
                SystemID = "SR_MZe",
                XsltType = "text/xsl",
                SecSign = SecSign.NTLMv2,
                RegGUI = false,
                UcsType = UcsType.Win1250,
                AppendIAA = AppendIAA.HTTP_HEADER,
                LdapPassword = AHesloFarmar
            };


            Response resp = com.Communicate(cc, AXmlPozadavek);


            return resp.resp;
        }

        public string OdeslatPozadavek2(string AUrlWebService, string AXmlPozadavek, bool APozadovatHeslo, string AHesloFarmar, ref string ErrNavratText, ref string ErrNavratCode)
        {
            Com com = new Com();
            CommunicateConfiguration cc = new CommunicateConfiguration()
            {
                SrvUrl = AUrlWebService,
                SrvInput = AXmlPozadavek,
                ProcessType = ProcessType.DATA_POST,
                Envelope = Envelope.FORM_MULTIPART,
                SystemID = "SR_MZe",
                XsltType = "text/xsl",
                SecSign = SecSign.NTLMv2,
                RegGUI = false,
                UcsType = UcsType.Win1250,
                AppendIAA = AppendIAA.HTTP_HEADER,
                LdapPassword = AHesloFarmar
            };


            Response resp = com.Communicate(cc, AXmlPozadavek);

            // ExT and ExC are copied unchanged, so the caller reads the error details next to the
            // response.
            ErrNavratText = resp.ExT;
            ErrNavratCode = resp.ExC;

            return resp.resp;
        }
    }
}
