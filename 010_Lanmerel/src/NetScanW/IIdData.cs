/*
 * Declares a dual COM interface that reads string properties such as Address, City, State, Zip,
 * County, Id, NameFirst and NameLast from a COM object, and makes calls that take a file name, a
 * license string or a state number. Every property is get-only and comes back as a BSTR, while
 * string arguments go out as ANSI null-terminated strings. A NetScanWex interface has the same
 * name but a different GUID, so callers must name the namespace they mean.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanW
{
    [ComImport, Guid("8AA8953F-CBED-499B-8001-BD49BAAEE280"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IIdData
    {
        [DispId(3)]
        string Address
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(4)]
        string City
        {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(5)]
        string State
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(6)]
        string Zip
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(7)]
        string Id
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(11)]
        int ProcState([In, MarshalAs(UnmanagedType.LPStr)] string FileName, int idState);
        [DispId(14)]
        int InitLibrary([In, MarshalAs(UnmanagedType.LPStr)] string license);
        /// <summary>
        /// This property is get-only, so the license can only be supplied through InitLibrary.
        /// </summary>
        [DispId(15)]
        string license
        {
            [DispId(15)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(26)]
        string County
        {
            [DispId(26)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(39)]
        string NameFirst
        {
            [DispId(39)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(41)]
        string NameLast
        {
            [DispId(41)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(58)]
        int AutoDetectState([In, MarshalAs(UnmanagedType.LPStr)] string file);
    }
}
