/*
 * Dual COM interface with one call that takes a file-type string and returns image data through a
 * BSTR out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanWex
{
    [ComImport, Guid("D2CD513F-F701-4AD6-A38C-903FD7EFA5B3"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ICImage
    {
        [DispId(4)]
        int GetImageBufferData([In, MarshalAs(UnmanagedType.LPStr)] string sFileType, [MarshalAs(UnmanagedType.BStr)][Out] out string pBuf);
    }
}
