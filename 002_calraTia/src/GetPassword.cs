using System;
using System.Windows.Forms;
namespace calraTia
{
    // SKELETON: to be filled.
    internal class GetPassword : System.Windows.Forms.Form
    {
        public int GetPasswordLDAP(string status, ref string password, IWin32Window owner) { throw new NotImplementedException(); }
    }
}
