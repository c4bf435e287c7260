using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Badges for a person: the expressions their fields show, barcodes, the fields of a badge type, and printing.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// The text with each "{Expression}" replaced by its value.
        /// </summary>
        public static string ResolveExpressions(string text, IEnumerable<ExpressionModel> expressions)
        {
            if (string.IsNullOrEmpty(text) || expressions == null)
                return text;
            foreach (var expression in expressions.Where(x => !string.IsNullOrEmpty(x.Expression)))
                text = text.Replace(expression.Expression, expression.Value ?? string.Empty);
            return text;
        }

        /// <summary>
        /// The expressions a badge can show for the person: "{Property}" for each of the person's simple properties,
        /// "{Work Email}" etc. for the addresses by type, "{CardNumber}", "{CardActiveOn}", "{CardExpiresOn}" for the first
        /// card, and "{Form.Field}" for each custom form value.
        /// </summary>
        public static ObservableCollection<ExpressionModel> SetExpressionsForPerson(PersonInfo person, IEnumerable<AddressInfo> addresses,
            IEnumerable<CardAssignmentInfo> cards, IEnumerable<CustomFormItemViewModel> customForms)
        {
            var expressions = new List<ExpressionModel>();
            if (person != null)
                foreach (var property in person.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                             .Where(x => x.CanRead && x.GetIndexParameters().Length == 0 &&
                                         (x.PropertyType == typeof(string) || x.PropertyType.IsValueType)))
                    expressions.Add(new ExpressionModel { Expression = $"{{{property.Name}}}", Value = Convert.ToString(property.GetValue(person)) });
            foreach (var address in (addresses ?? Enumerable.Empty<AddressInfo>()).Where(x => x != null))
            {
                var value = address is EmailAddressInfo email ? email.MailTo :
                    address is PhoneInfo phone ? phone.Number :
                    address is MailingAddressInfo mail ? string.Join(", ", new[] { mail.Street, mail.City, mail.Province, mail.PostalCode, mail.Country }.Where(x => !string.IsNullOrWhiteSpace(x))) : null;
                var kind = address is EmailAddressInfo ? "Email" : address is PhoneInfo ? "Phone" : "Address";
                var expression = $"{{{address.Type} {kind}}}";
                if (expressions.All(x => x.Expression != expression))
                    expressions.Add(new ExpressionModel { Expression = expression, Value = value });
            }
            var card = cards?.FirstOrDefault();
            expressions.Add(new ExpressionModel { Expression = "{CardNumber}", Value = card?.DisplayCardNumber });
            expressions.Add(new ExpressionModel { Expression = "{CardActiveOn}", Value = card == null || card.ActiveOn == default ? null : card.ActiveOn.ToLocalTime().ToShortDateString() });
            expressions.Add(new ExpressionModel { Expression = "{CardExpiresOn}", Value = card == null || card.ExpiresOn == default ? null : card.ExpiresOn.ToLocalTime().ToShortDateString() });
            foreach (var customForm in customForms ?? Enumerable.Empty<CustomFormItemViewModel>())
                foreach (var value in (IDictionary<string, object>)customForm.CustomData ?? new Dictionary<string, object>())
                    expressions.Add(new ExpressionModel { Expression = $"{{{customForm.ApplicationName}.{value.Key}}}", Value = Convert.ToString(value.Value) });
            return new ObservableCollection<ExpressionModel>(expressions);
        }

        /// <summary>A barcode field's default name: its symbology's name.</summary>
        public static string GetBarcodeName(string barcodeSymbology) =>
            string.IsNullOrWhiteSpace(barcodeSymbology) ? Properties.Resources.Barcode : barcodeSymbology.Replace("_", " ");

        /// <summary>
        /// A PNG of the value (its expressions resolved) in the symbology (a ZXing format name; Code 128 when unknown).
        /// Null when there is nothing to encode.
        /// </summary>
        public static byte[] GenerateBarcode(string barcodeSymbology, string value, IEnumerable<ExpressionModel> expressions)
        {
            var content = ResolveExpressions(value, expressions);
            if (string.IsNullOrWhiteSpace(content))
                content = "0000000000";
            if (!Enum.TryParse((barcodeSymbology ?? string.Empty).Replace(" ", "_"), true, out ZXing.BarcodeFormat format))
                format = ZXing.BarcodeFormat.CODE_128;
            var writer = new ZXing.BarcodeWriter { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 100, Margin = 0, PureBarcode = true } };
            using (var bitmap = writer.Write(content))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The view models of a badge type's fields for a person's badge, the ID photo fields showing the person's photo or signature.
        /// </summary>
        public static async Task<ObservableCollection<IDragResize>> GetBadgeTypeFields(IEnumerable<BadgeTypeFieldInfo> fields, ObservableCollection<IDragResize> current,
            byte[] idPhotoImage, byte[] signatureImage)
        {
            var result = new ObservableCollection<IDragResize>();
            foreach (var field in fields ?? Enumerable.Empty<BadgeTypeFieldInfo>())
            {
                switch (field)
                {
                    case BadgeTypeTextFieldInfo text:
                        result.Add(BadgeTypeTextFieldViewModel.Create(text));
                        break;
                    case BadgeTypeImageFieldInfo image:
                        var imageField = BadgeTypeImageFieldViewModel.Create(image);
                        imageField.Image = await Client.GetImageByCategoryAsync(field, "Image");
                        result.Add(imageField);
                        break;
                    case BadgeTypeBarcodeFieldInfo barcode:
                        var barcodeField = BadgeTypeBarcodeFieldViewModel.Create(barcode);
                        barcodeField.Image = GenerateBarcode(barcodeField.BarcodeSymbology, barcodeField.Value, null);
                        result.Add(barcodeField);
                        break;
                    case BadgeTypeIdPhotoFieldInfo idPhoto:
                        var idPhotoField = BadgeTypeIdPhotoFieldViewModel.Create(idPhoto);
                        idPhotoField.Image = idPhotoField.PhotoCategory == "Signature" ? signatureImage : idPhotoImage;
                        result.Add(idPhotoField);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Prints the badge: the front, then the back when a field is on it, each side as the designer lays it out.
        /// </summary>
        public static void Print(PrintDialog printDialog, BadgeTypeInfo badgeType, IEnumerable<IDragResize> fields, object owner, IEnumerable<ExpressionModel> expressions)
        {
            var all = (fields ?? Enumerable.Empty<IDragResize>()).ToList();
            foreach (var isBack in new[] { false, true })
            {
                var side = isBack ? BadgeSides.Back : BadgeSides.Front;
                if (isBack && all.All(x => x.BadgeSide != side))
                    continue;
                var canvas = new Canvas
                {
                    Width = GetBadgeWidth(isBack, badgeType) ?? 324.77,
                    Height = GetBadgeHeight(isBack, badgeType) ?? 204.13,
                    Background = new SolidColorBrush(GetBadgeBackgroundColor(isBack, badgeType)),
                    ClipToBounds = true
                };
                foreach (var field in all.Where(x => x.BadgeSide == side).OrderBy(x => x.ZIndex))
                {
                    FrameworkElement element;
                    if (field is BadgeTypeTextFieldViewModel text)
                    {
                        var value = ResolveExpressions(text.Text, expressions) ?? string.Empty;
                        element = new TextBlock
                        {
                            Text = text.UpperCase ? value.ToUpper() : value,
                            FontSize = text.FontSize > 0 ? text.FontSize : 12,
                            FontFamily = text.FontFamily ?? new FontFamily("Segoe UI"),
                            FontStyle = text.FontStyle,
                            FontWeight = text.FontWeight,
                            Foreground = new SolidColorBrush(text.Color),
                            TextAlignment = text.TextAlignment
                        };
                    }
                    else
                    {
                        var bytes = field is BadgeTypeImageFieldViewModel image ? image.Image?.Image :
                            field is BadgeTypeBarcodeFieldViewModel barcode ? GenerateBarcode(barcode.BarcodeSymbology, barcode.Value, expressions) :
                            (field as BadgeTypeIdPhotoFieldViewModel)?.Image;
                        element = new Image { Source = bytes.ToBitmapImage(), Stretch = Stretch.Uniform };
                    }
                    element.Width = field.Width;
                    element.Height = field.Height;
                    element.Opacity = field.Opacity;
                    element.RenderTransform = new RotateTransform(field.Rotation, field.Width / 2.0, field.Height / 2.0);
                    Canvas.SetLeft(element, field.X);
                    Canvas.SetTop(element, field.Y);
                    Panel.SetZIndex(element, field.ZIndex);
                    canvas.Children.Add(element);
                }
                canvas.Measure(new Size(canvas.Width, canvas.Height));
                canvas.Arrange(new Rect(0, 0, canvas.Width, canvas.Height));
                printDialog.PrintVisual(canvas, badgeType?.CommonName ?? Properties.Resources.Badge);
            }
        }
    }
}
