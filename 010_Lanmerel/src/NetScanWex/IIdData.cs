/*
 * Declares a second dual COM interface, told apart from the NetScanW one of the same name by its
 * GUID. It sets a region by integer id, reads country strings in three forms and returns
 * face-image data.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanWex
{
    [ComImport, Guid("A3D13F9A-EBD2-43DB-89AE-91CC1FDC2269"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IIdData
    {
        [DispId(1)]
        int RegionSet([In] int RegionId);
        [DispId(12)]
        string CountryShort
        {
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The image data comes back in the BSTR out parameter, separate from the int the method
        /// returns.
        /// </summary>
        [DispId(20)]
        int GetFaceImageBuffer(
            [In, MarshalAs(UnmanagedType.LPStr)] string sSource,
            [MarshalAs(UnmanagedType.BStr)]
            [Out] out string pBuf, 
            [In, MarshalAs(UnmanagedType.LPStr)] string sFileType, 
            [In] int nStateID);

        [DispId(69)]
        string CountryISO2
        {
            [DispId(69)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

        }

        [DispId(70)]
        string CountryISO3
        {
            [DispId(70)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

        }
    }
}
