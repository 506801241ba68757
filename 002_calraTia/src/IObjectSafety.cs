using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace calraTia
{
    /// <summary>
    /// ComImport with this GUID declares the existing COM safety interface; the method order and
    /// signatures must match its vtable.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("E8DB671F-34EB-4046-89B4-4DB73BE4C48A")]
    interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as the int result instead of turning failures into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(
            [In] ref Guid riid,
            out int pdwSupportedOptions,
            out int pdwEnabledOptions);

        [PreserveSig]
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        int SetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [In] int dwOptionSetMask,
            [In] int dwEnabledOptions);
    }
}
