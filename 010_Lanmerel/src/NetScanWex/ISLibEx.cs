/*
 * Dual COM interface pairing InitLibraryEx, which takes a license plus an owner id and name, with
 * UnInitEx, which takes the same owner id.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanWex
{
    [ComImport, Guid("A7BAE800-F1D0-4CF2-847D-25B41E108158"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ISLibEx
    {
        [DispId(2)]
        int InitLibraryEx([In, MarshalAs(UnmanagedType.LPStr)] string license, [In] int OwnerId, [In, MarshalAs(UnmanagedType.LPStr)] string OwnerName);
        [DispId(3)]
        int UnInitEx([In] int OwnerId);
    }
}
