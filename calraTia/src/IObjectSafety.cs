/*
 * Imports the standard COM IObjectSafety interface by its fixed GUID, so a host can query and set
 * scripting and initialization safety options.
 */
using System;
using System.Runtime.InteropServices;

namespace calraTia
{
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig returns the raw HRESULT as int instead of turning failures into exceptions.
        /// </summary>
        [PreserveSig]
        int GetInterfaceSafetyOptions(
            [In] ref Guid riid,
            out int pdwSupportedOptions,
            out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [In] int dwOptionSetMask,
            [In] int dwEnabledOptions);
    }
}
