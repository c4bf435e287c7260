// Stand-in for the ID-scanner SDK's COM class NetScanW.CPassport (machine-readable passport fields and face).
namespace NetScanW
{
    public class CPassport
    {
        /// <summary>Accepts no licence key.</summary>
        public int Init(string license) => -1;

        public int Process(string file) => Device.Document == null ? -2 : 1;

        /// <summary>Writes the face photo to the given file; -1 when the document has none.</summary>
        public int GetFace(string file) => Device.CopyImage("Face", file);

        public string country => Device.Field("country");
        public string CountryLong => Device.Field("CountryLong");
        public string DateOfBirth => Device.Field("DateOfBirth");
        public string ExpirationDate => Device.Field("ExpirationDate");
        public string NameFirst => Device.Field("NameFirst");
        public string NameLast => Device.Field("NameLast");
        public string NameMiddle => Device.Field("NameMiddle");
        public string Nationality => Device.Field("Nationality");
        public string NationalityLong => Device.Field("NationalityLong");
        public string PassportNumber => Device.Field("PassportNumber");
        public string PersonalNumber => Device.Field("PersonalNumber");
        public string Sex => Device.Field("Sex");
    }
}
