using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Icons by object type and the photo helpers (size and EXIF rotation).
    /// </summary>
    public static partial class GlobalContext
    {
        private const string IMAGES_16 = "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/";

        /// <summary>
        /// A photo wider or taller than this is scaled down before upload.
        /// </summary>
        private const int MAX_IMAGE_SIZE = 1024;

        /// <summary>
        /// The 16x16 icon of an object's type (the same icons the folder tree uses).
        /// </summary>
        public static ImageSource GetImageForType(this BaseInfo item)
        {
            string icon;
            switch (item)
            {
                case null: return null;
                case InstanceInfo _: return DXImageHelper.GetImageSource("/Images/Data/Database_16x16.png");
                case FolderInfo _: return DXImageHelper.GetImageSource("/Images/Actions/Open_16x16.png");
                case PersonInfo _: return DXImageHelper.GetImageSource("/Images/People/Employee_16x16.png");
                case UserInfo _: return DXImageHelper.GetImageSource("/Images/People/Customer_16x16.png");
                case ControllerInfo _: icon = "controller.png"; break;
                case DownstreamInfo _: icon = "downstream.png"; break;
                case CameraInfo _: icon = "camera.png"; break;
                case BuildingInfo _: icon = "building.png"; break;
                case BoschPanelInfo _: icon = "panel.png"; break;
                case AppInfo _: icon = "applications.png"; break;
                default:
                    var name = item.GetType().Name.Replace("Info", string.Empty);
                    icon = name.EndsWith("Reader") ? "reader.png"
                        : name.EndsWith("Input") ? "input.png"
                        : name.EndsWith("Output") ? "lightning.png"
                        : name.EndsWith("Door") ? "door.png"
                        : name.EndsWith("Area") ? "zone.png"
                        : "device.png";
                    break;
            }
            return new BitmapImage(new Uri(IMAGES_16 + icon));
        }

        /// <summary>
        /// The text a video pane shows when no player is available for its camera.
        /// </summary>
        public static UIElement AddNullText(double fontSize, string pluginId)
        {
            return new TextBlock
            {
                Text = $"{Properties.Resources.Video_Player}: {pluginId}",
                FontSize = fontSize,
                Foreground = System.Windows.Media.Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
        }

        /// <summary>
        /// Scales an image down so that neither side is larger than MAX_IMAGE_SIZE; smaller images are returned unchanged.
        /// </summary>
        public static byte[] AutoResizeImage(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var image = System.Drawing.Image.FromStream(input))
            {
                if (image.Width <= MAX_IMAGE_SIZE && image.Height <= MAX_IMAGE_SIZE)
                    return data;
                var scale = Math.Min((double)MAX_IMAGE_SIZE / image.Width, (double)MAX_IMAGE_SIZE / image.Height);
                using (var resized = new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale)))
                {
                    foreach (var property in image.PropertyItems)
                        resized.SetPropertyItem(property);
                    using (var output = new MemoryStream())
                    {
                        resized.Save(output, image.RawFormat.Equals(ImageFormat.Png) ? ImageFormat.Png : ImageFormat.Jpeg);
                        return output.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Turns a photo upright by its EXIF orientation (tag 0x0112) and drops the tag.
        /// </summary>
        public static byte[] FixImageRotation(byte[] data, string extension)
        {
            const int orientationId = 0x0112;
            using (var input = new MemoryStream(data))
            using (var image = System.Drawing.Image.FromStream(input))
            {
                if (!image.PropertyIdList.Contains(orientationId))
                    return data;
                var rotate = RotateFlipType.RotateNoneFlipNone;
                switch (image.GetPropertyItem(orientationId).Value[0])
                {
                    case 2: rotate = RotateFlipType.RotateNoneFlipX; break;
                    case 3: rotate = RotateFlipType.Rotate180FlipNone; break;
                    case 4: rotate = RotateFlipType.Rotate180FlipX; break;
                    case 5: rotate = RotateFlipType.Rotate90FlipX; break;
                    case 6: rotate = RotateFlipType.Rotate90FlipNone; break;
                    case 7: rotate = RotateFlipType.Rotate270FlipX; break;
                    case 8: rotate = RotateFlipType.Rotate270FlipNone; break;
                }
                if (rotate == RotateFlipType.RotateNoneFlipNone)
                    return data;
                image.RotateFlip(rotate);
                image.RemovePropertyItem(orientationId);
                using (var output = new MemoryStream())
                {
                    image.Save(output, string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Png : ImageFormat.Jpeg);
                    return output.ToArray();
                }
            }
        }
    }
}
