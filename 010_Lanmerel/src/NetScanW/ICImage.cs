/*
 * Declares a dual COM interface with one call that hands the COM object a license string and gets
 * an int back.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanW
{
    [ComImport, Guid("2E1A77B0-8B39-4AA5-9B24-3F234837A70E"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ICImage
    {
        [DispId(4)]
        int InitLibrary([In, MarshalAs(UnmanagedType.LPStr)] string license);
    }
}
