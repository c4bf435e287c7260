// Stand-in for the ID-scanner SDK's COM class NetScanW.SLibEx (the scanner itself): members ScannerWrapper calls.
namespace NetScanW
{
    public class SLibEx
    {
        private short _calibrated;

        public short Resolution { get; set; }
        public short ScanWidth { get; set; }
        public short ScanHeight { get; set; }

        public short IsNeedCalibration =>
            _calibrated == 0 && short.TryParse(Device.Field("NeedsCalibration"), out var n) ? n : (short)0;

        public short ScannerType => short.TryParse(Device.Field("ScannerType"), out var t) ? t : (short)0;

        public void CalibrateScanner()
        {
            if (Device.Document == null) throw new System.InvalidOperationException("No scanner attached");
            _calibrated = 1;
        }

        /// <summary>1 when a document was scanned (and written to FileName when one is given), -1 when none.</summary>
        public int ScanToFile(string FileName)
        {
            if (Device.Document == null) return -1;
            return Device.CopyImage("Image", FileName);
        }

        public void ResetIntImage() { }

        public void StopScan() { }
    }
}
