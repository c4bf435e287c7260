namespace Lanmerel.Keep.WebApi.Model
{
    public class TfaRequest
    {
        public string CurrentPassword { get; set; }
        public string OneTimePassword { get; set; }
        public TfaRequestActions Action { get; set; }
    }

    /// <summary>
    /// The wrapper and the server name the same actions differently; both names stand for one value.
    /// </summary>
    public enum TfaRequestActions
    {
        EnableTfa,
        RemoveTfa,
        GetSecretQrCodeImage,
        VerifyTfaCode,
        Generate = EnableTfa,
        Delete = RemoveTfa,
        GenerateQrCode = GetSecretQrCodeImage,
        OneTimePasswordForTesting = VerifyTfaCode
    }
}
