// Stand-in for the ID-scanner SDK's helper AcuantConstants (scanner type code to name).
namespace NetScanW
{
    public static class AcuantConstants
    {
        public static string GetScannerNameByType(short type) => type == 0 ? "No scanner" : "Scanner type " + type;
    }
}
