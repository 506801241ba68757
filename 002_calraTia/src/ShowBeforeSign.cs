using System;
using System.Xml;
using System.Windows.Forms;
namespace calraTia
{
    // SKELETON: to be filled.
    internal class ShowBeforeSign : System.Windows.Forms.Form
    {
        public void ShowBefSign(ref XmlDocument doc, string signerInfo, bool a, bool b, string xsltType, string xslPath, string pdfFilePath, string tempPath, IWin32Window owner, bool includeXmlStr = false, string SystemID = null) { throw new NotImplementedException(); }
    }
}
