using System;
using System.Windows.Forms;
namespace calraTia
{
    // SKELETON: to be filled.
    internal class CreateIdentity : System.Windows.Forms.Form
    {
        public VokoRegistryIdentity AddIdentity(string systemId, IWin32Window owner) { throw new NotImplementedException(); }
        public void EditIdentity(string systemId, string identValue, IWin32Window owner) { throw new NotImplementedException(); }
    }
}
