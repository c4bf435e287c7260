/*
 * Declares a dual COM interface for a scanner object. Resolution, width and height are read-write
 * shorts, and calibration need and scanner type are read-only. Its methods calibrate, scan to a
 * named file, reset an internal image and stop a scan.
 */
using System;
using System.Runtime.InteropServices;

namespace NetScanW
{
    [ComImport, Guid("8D4747F6-64C0-4BD6-B759-6B3592B7D1E7"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ISLibEx
    {
        [DispId(1)]
        short Resolution
        {
            [DispId(1)]
            get;
            [param: In]
            [DispId(1)]
            set;
        }
        [DispId(2)]
        short ScanWidth
        {
            [DispId(2)]
            get;
            [param: In]
            [DispId(2)]
            set;
        }
        [DispId(3)]
        short ScanHeight
        {
            [DispId(3)]
            get;
            [param: In]
            [DispId(3)]
            set;
        }
        [DispId(8)]
        short IsNeedCalibration
        {
            [DispId(8)]
            get;
        }
        [DispId(9)]
        void CalibrateScanner();
        /// <summary>
        /// The file name is sent as an ANSI null-terminated string.
        /// </summary>
        [DispId(11)]
        int ScanToFile([In, MarshalAs(UnmanagedType.LPStr)] string FileName);
        [DispId(16)]
        void ResetIntImage();
        [DispId(18)]
        void StopScan();
        [DispId(21)]
        short ScannerType
        {
            [DispId(21)]
            get;
        }
    }
}
