using System;
using System.Windows.Forms;
namespace calraTia
{
    // SKELETON: to be filled.
    internal class CertSelect : System.Windows.Forms.Form
    {
        public void select(ref string certHash, string caption, bool offerRemember, ref string remember) { throw new NotImplementedException(); }
        public void select(ref string certHash, string caption, bool offerRemember, ref string remember, IWin32Window owner) { throw new NotImplementedException(); }
    }
}
