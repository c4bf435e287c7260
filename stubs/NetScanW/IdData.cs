// Stand-in for the ID-scanner SDK's COM class NetScanW.IdData (fields read off a licence or ID card).
namespace NetScanW
{
    public class IdData
    {
        public string Address => Device.Field("Address");
        public string City => Device.Field("City");
        public string State => Device.Field("State");
        public string Zip => Device.Field("Zip");
        public string Id => Device.Field("Id");
        public string license => Device.Field("license");
        public string County => Device.Field("County");
        public string NameFirst => Device.Field("NameFirst");
        public string NameLast => Device.Field("NameLast");

        /// <summary>Accepts no licence key.</summary>
        public int InitLibrary(string license) => -1;

        public int AutoDetectState(string file) =>
            Device.Document == null ? -2 : int.TryParse(Device.Field("StateId"), out var s) ? s : -1;

        public int ProcState(string FileName, int idState) => Device.Document == null ? -1 : 1;
    }
}
