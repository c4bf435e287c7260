/*
 * Lets the user bring in a signature image, either from a file or from an image-capture app event,
 * then pan and zoom it on a canvas behind a fixed crop box, and stores the cropped result as JPEG
 * bytes in ImageData. Upload and the capture event both load the picture, record its pixel size
 * and call Cropping, which switches State and picks a fitting Zoom. Dragging shifts the image by a
 * translate offset kept in X and Y, and Crop maps that offset and the zoom back to source pixels.
 * Setting ImageData re-renders the preview, and Discard clears it back to a bundled placeholder.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.Win32;
using System.IO;
using Lanmerel.Keep.WebApi.Wrapper;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SignatureCapture.xaml
    /// </summary>
    public partial class SignatureCapture : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Modes of the control; the default DisplayPhoto (value zero) is the only one in which
        /// HasImage can be true.
        /// </summary>
        public enum SignatureCaptureState
        {
            DisplayPhoto,
            Crop,
            Import,
            Cropping
        }

        private SignatureCaptureState _state;

        public SignatureCaptureState State
        {
            get => _state;
            // Changing State also raises HasImage, since HasImage depends on it.
            private set
            {
                if (_state == value) return;

                _state = value;
                RaisePropertyChanged("State");
                RaisePropertyChanged("HasImage");
            }
        }

        private int _pixelHeight;

        public int PixelHeight
        {
            get => _pixelHeight;
            // Pixel size of the loaded source; it also sets the Image element's size, which
            // OnZoomChanged later scales from.
            set
            {
                _pixelHeight = value;
                Image.Height = value;
            }
        }

        private int _pixelWidth;

        public int PixelWidth
        {
            get => _pixelWidth;
            set
            {
                _pixelWidth = value;
                Image.Width = value;
            }
        }

        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register("ImageData", typeof(byte[]), typeof(SignatureCapture),
                new UIPropertyMetadata(OnImageDataChanged));

        public byte[] ImageData
        {
            get => (byte[])GetValue(ImageDataProperty);
            set => SetValue(ImageDataProperty, value);
        }

        /// <summary>
        /// Null bytes show the bundled placeholder image; otherwise the bytes are decoded into the
        /// preview. HasImage is raised because it reads ImageData.
        /// </summary>
        private static void OnImageDataChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var signatureCapture = (SignatureCapture)sender;
            var imageData = (byte[])args.NewValue;
            if (imageData == null)
            {
                signatureCapture.ImageSource = GlobalContext
                    .UriToByteArray(
                        new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/signature.png"))
                    .ToBitmapImage();
            }
            else
            {
                signatureCapture.ImageSource = imageData.ToBitmapImage();
            }

            signatureCapture.RaisePropertyChanged("HasImage");
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(SignatureCapture),
                new PropertyMetadata(0.0, OnZoomChanged));

        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        /// <summary>
        /// Zoom is a percentage change, so the scale factor is 1 + Zoom / 100; 0 means actual pixel
        /// size and -80 means one fifth. Values at or below -100 would give a zero or negative size
        /// and are ignored. After resizing, the image is re-centred on the canvas.
        /// </summary>
        public static void OnZoomChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var signatureCapture = (SignatureCapture)sender;
            if (signatureCapture.Zoom > -100)
            {
                signatureCapture.Image.Height =
                    signatureCapture.PixelHeight * (1 + signatureCapture.Zoom / 100);
                signatureCapture.Image.Width =
                    signatureCapture.PixelWidth * (1 + signatureCapture.Zoom / 100);
                Canvas.SetLeft(signatureCapture.Image,
                    (signatureCapture.Canvas.ActualWidth - signatureCapture.Image.Width) / 2);
                Canvas.SetTop(signatureCapture.Image,
                    (signatureCapture.Canvas.ActualHeight - signatureCapture.Image.Height) / 2);
            }
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(SignatureCapture),
                new UIPropertyMetadata(OnImageSourceChanged));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// A new non-null source re-centres the image using its current Width and Height.
        /// </summary>
        private static void OnImageSourceChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var signatureCapture = (SignatureCapture)sender;
            if ((BitmapSource)args.NewValue != null)
            {
                Canvas.SetLeft(signatureCapture.Image,
                    (signatureCapture.Canvas.ActualWidth - signatureCapture.Image.Width) / 2);
                Canvas.SetTop(signatureCapture.Image,
                    (signatureCapture.Canvas.ActualHeight - signatureCapture.Image.Height) / 2);
            }
        }

        /// <summary>
        /// True only while not importing or cropping and after some image bytes have been stored.
        /// </summary>
        public bool HasImage =>
            State == SignatureCaptureState.DisplayPhoto && ImageData != null;

        /// <summary>
        /// Drag offset of the image from its centred position, in screen units; Crop divides it by
        /// the zoom scale to get source pixels.
        /// </summary>
        private double X { get; set; }
        private double Y { get; set; }
        private bool IsSelected { get; set; }
        /// <summary>
        /// Where inside the image the mouse went down, so the image keeps that spot under the
        /// cursor while dragging.
        /// </summary>
        private Point Point { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shows the placeholder image until real data arrives.
        /// </summary>
        public SignatureCapture()
        {
            InitializeComponent();
            SignatureCaptureControl.ImageSource = GlobalContext
                .UriToByteArray(
                    new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/signature.png"))
                .ToBitmapImage();
        }

        /// <summary>
        /// Size of the crop box in screen units; Crop keeps this 200 by 142 shape and outputs twice
        /// its size.
        /// </summary>
        private const int CropHeight = 142;
        private const int CropWidth = 200;

        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(Image, (Canvas.ActualWidth - Image.Width) / 2);
            Canvas.SetTop(Image, (Canvas.ActualHeight - Image.Height) / 2);
        }

        /// <summary>
        /// Captures the mouse so Dragging keeps receiving moves outside the image, and hooks
        /// EndMove to the image's left-button release.
        /// </summary>
        public void StartMove(object sender, MouseButtonEventArgs e)
        {
            IsSelected = true;
            Point = e.GetPosition(Image);
            Image.CaptureMouse();
            Image.AddHandler(MouseLeftButtonUpEvent, (MouseButtonEventHandler)EndMove, false);
        }

        public void Dragging(object sender, MouseEventArgs e)
        {
            if (IsSelected)
            {
                // The offset is the cursor minus the centred position minus the grab point.
                // Example: canvas 400 wide, image 200, so centred left is 100; grabbed 50 in,
                // cursor at 170 gives X = 170 - 100 - 50 = 20.
                X = e.GetPosition(Canvas).X -
                    (Canvas.ActualWidth - Image.Width) / 2 - Point.X;
                Y = e.GetPosition(Canvas).Y -
                    (Canvas.ActualHeight - Image.Height) / 2 - Point.Y;
                Image.RenderTransform = new TranslateTransform
                {
                    X = X,
                    Y = Y
                } ;
            }
        }

        public void EndMove(object sender, MouseButtonEventArgs e)
        {
            IsSelected = false;
            Image.ReleaseMouseCapture();
        }

        private void Upload(object sender, RoutedEventArgs e)
        {
            // The filter label comes from localized resources; only jpg, png and bmp files are
            // offered.
            var dlg = new OpenFileDialog
                { Filter = Properties.Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp" };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                var bytes = File.ReadAllBytes(dlg.FileName);
                var path = Path.GetExtension(dlg.FileName);
                // The extension is passed along with the bytes so GlobalContext.FixImageRotation
                // can correct the orientation before decoding.
                SignatureCaptureControl.Image.Source =
                    GlobalContext.FixImageRotation(bytes, path).ToBitmapImage();

                // Images with 8 bits per pixel are rejected with an error; others get their pixel
                // size recorded and enter cropping.
                if (((BitmapSource)Image.Source).Format.BitsPerPixel != 8)
                {
                    PixelHeight = ((BitmapImage)SignatureCaptureControl.Image.Source).PixelHeight;
                    PixelWidth = ((BitmapImage)SignatureCaptureControl.Image.Source).PixelWidth;
                    Cropping();
                }
                else
                {
                    MessageBox.Show(
                        Properties.Resources.Unable_to_add_photo_because_it_is_encoded_in_an_unsupported_format ??
                        "", Properties.Resources.Identification_Photo,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        private void Import(object sender, RoutedEventArgs e)
        {
            State = SignatureCaptureState.Import;

            // Subscribes to messenger events until Cancel or the first matching capture
            // unsubscribes.
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            State = SignatureCaptureState.DisplayPhoto;
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        private void OnEventMessageReceived(EventMessageReceived message)
        {
            // Only events from the image-capture app that carry an "Image Captured" object link
            // are used; others are ignored and the subscription stays.
            if (message.Data.AppKey == GlobalContext.KeepImageCaptureApp.Key)
            {
                if (message.Data.ObjectLinks.Any(x => x.CommonName == "Image Captured"))
                {
                    var eventData =
                        ObjectPersistence.BsonBase64To<ImageCapturedEventData>(message.Data.EventDataBsonBase64);
                    // The message may arrive off the UI thread, so the image and state are updated
                    // through the Dispatcher.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        SignatureCaptureControl.Image.Source = eventData.ImageData.ToBitmapImage();
                        PixelHeight = ((BitmapImage)SignatureCaptureControl.Image.Source).PixelHeight;
                        PixelWidth = ((BitmapImage)SignatureCaptureControl.Image.Source).PixelWidth;
                        Cropping();
                    }));

                    // Unsubscribes after the first captured image, so later captures do not
                    // replace it.
                    Messenger.Default.Unregister<EventMessageReceived>(this);
                }
            }
        }

        private void Cropping()
        {
            State = SignatureCaptureState.Cropping;
            // Chooses the zoom that fits the longer side into the crop box. Example: a 1000 by 500
            // image uses the width branch, (200 / 1000 - 1) * 100 = -80, scale 0.2, shown as 200
            // by 100. A 500 by 1000 image gives (142 / 1000 - 1) * 100 = -85.8, shown at about 71
            // by 142. Square images use the width branch.
            Zoom = PixelHeight > PixelWidth
                ? (CropHeight / (double)PixelHeight - 1) * 100
                : (CropWidth / (double)PixelWidth - 1) * 100;
        }

        private void Crop(object sender, RoutedEventArgs e)
        {
            // Converts the crop box back to source pixels by dividing by the scale; at Zoom -80
            // the box is 1000 by 710 source pixels.
            var w = (int)(CropWidth / (1 + Zoom / 100));
            var h = (int)(CropHeight / (1 + Zoom / 100));
            var source = (BitmapSource)Image.Source;
            // Centres the box on the source, then shifts it against the drag offset scaled to
            // source pixels; dragging the image right by 20 at scale 0.2 moves the box 100 pixels
            // left.
            var x = (int)((source.PixelWidth - w) * 0.5 - X / (1 + Zoom / 100));
            var y = (int)((source.PixelHeight - h) * 0.5 - Y / (1 + Zoom / 100));
            var bitmap = new WriteableBitmap(source).Crop(x, y, w, h);
            // Scales the crop so it covers 400 by 284. Example: a 1000 by 710 crop gives ratio
            // min(2.5, 2.5) = 2.5 and ends up 400 by 284.
            var ratio = Math.Min(bitmap.PixelWidth / (double)400, bitmap.PixelHeight / (double)284);
            // Storing the JPEG bytes fires OnImageDataChanged, which shows the cropped result.
            ImageData = bitmap.Resize((int)(bitmap.PixelWidth / ratio), (int)(bitmap.PixelHeight / ratio), WriteableBitmapExtensions.Interpolation.Bilinear)
                .ToJpegBytes();
            // Resets zoom and drag offset so the next load starts centred at actual size.
            Zoom = 0;
            X = 0;
            Y = 0;
            Image.RenderTransform = new TranslateTransform
            {
                X = X,
                Y = Y
            };
            State = SignatureCaptureState.DisplayPhoto;
        }

        private void Discard(object sender, RoutedEventArgs e)
        {
            // Null makes OnImageDataChanged show the placeholder and HasImage turn false.
            ImageData = null;
        }

        /// <summary>
        /// Writes the current ImageData bytes, already JPEG from Crop, to the chosen file.
        /// </summary>
        private void Save(object sender, ItemClickEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                DefaultExt = "jpg", Filter = "JPEG (*.jpg;*.jpeg;*.jpe;*.jfif)|*.jpg;*.jpeg;*.jpe;*.jfif"
            };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                File.WriteAllBytes(dlg.FileName, ImageData);
            }
        }
    }
}
