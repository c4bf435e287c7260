using System;
using DevExpress.Office.Services;
using DevExpress.Office.Utils;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Puts a template's images and styles into the exported HTML itself (data URIs), so the sent
    /// e-mail needs no files beside it.
    /// </summary>
    public class CustomUriProvider : IUriProvider
    {
        public string CreateImageUri(string rootUri, OfficeImage image, string relativeUri) =>
            $"data:{image.ContentType};base64,{Convert.ToBase64String(image.Data)}";

        public string CreateCssUri(string rootUri, string styleText, string relativeUri) => string.Empty;
    }
}
