using System;
using System.Windows.Forms;
namespace calraTia
{
    // SKELETON: to be filled.
    internal class CredentialsDialog : System.Windows.Forms.Form
    {
        public void credo(ref string login, ref string password, IWin32Window owner) { throw new NotImplementedException(); }
        public void credo(ref string login, ref string password, string message, IWin32Window owner) { throw new NotImplementedException(); }
    }
}
