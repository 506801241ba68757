/*
 * Declares a dual COM interface, so both IDispatch and vtable clients can call its one method.
 */
using System.Runtime.InteropServices;

namespace calraTia
{
    [ComVisible(true)]
    [Guid("466b7514-6c13-43fd-a1a8-59c4c5cf5150")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IHelperClass
    {
        string b64encode(string filePath);
    }
}
