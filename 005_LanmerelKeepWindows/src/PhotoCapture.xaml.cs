/*
 * Lets the user load a photo from a file or a webcam snapshot, pan and zoom it behind a fixed crop
 * frame, and store the cropped result as PNG bytes in ImageData. Upload and Capture set the
 * image's native pixel size and call Cropping, which picks a starting zoom so the image fits the
 * frame. Dragging keeps a screen-space offset in X and Y, and Crop turns the zoom and that offset
 * back into source pixels. The State property moves between Webcam, Cropping and DisplayPhoto, and
 * HasImage is derived from State and ImageData.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Microsoft.Win32;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for PhotoCapture.xaml
    /// </summary>
    public partial class PhotoCapture : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties
        
        /// <summary>
        /// Setting this to a byte array decodes it into ImageSource; setting it to null shows the
        /// packaged placeholder image instead.
        /// </summary>
        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register("ImageData", typeof(byte[]), typeof(PhotoCapture), new UIPropertyMetadata(OnImageDataChanged));
        
        /// <summary>
        /// Percent change from the native pixel size: 0 is actual size and -50 is half size.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(PhotoCapture), new PropertyMetadata(0.0, OnZoomChanged));
        
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PhotoCapture), new UIPropertyMetadata(OnImageSourceChanged));
        
        #endregion Dependency Properties
        
        #region Private Fields
        
        private PhotoCaptureState state;
        private int pixelHeight;
        private int pixelWidth;
        
        /// <summary>
        /// Size of the crop frame in screen units; Crop resizes its result to cover at least 284 by
        /// 400 pixels, which is twice this size.
        /// </summary>
        private const int CropHeight = 200;
        private const int CropWidth = 142;
        
        #endregion Private Fields
        
        #region Properties

        
        public PhotoCaptureState State
        {
            get { return state; }
            
            // Raises HasImage as well, because HasImage depends on State.
            private set
            {
                if (state == value) return;
                
                state = value;
                
                RaisePropertyChanged("State");
                RaisePropertyChanged("HasImage");
            }
        }
        
        public int PixelHeight
        {
            get { return pixelHeight; }
            // Sets the displayed height to the unzoomed size; OnZoomChanged scales from this
            // value.
            set
            {
                pixelHeight = value;
                Image.Height = value;
            }
        }
        
        public int PixelWidth
        {
            get { return pixelWidth; }
            set
            {
                pixelWidth = value;
                Image.Width = value;
            }
        }
        
        public byte[] ImageData
        {
            get => (byte[])GetValue(ImageDataProperty);
            set => SetValue(ImageDataProperty, value);
        }
        
        private static void OnImageDataChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PhotoCapture photoCapture = (PhotoCapture)sender;
            byte[] bytes = (byte[])args.NewValue;
            if (bytes == null)
            {
                // Null data falls back to the bundled placeholder, so the control never shows an
                // empty image after Discard.
                photoCapture.ImageSource = photoCapture.ImageSource = BitmapImageExtensions.ToBitmapImage(GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png")));;
            }
            else
            {
                photoCapture.ImageSource = bytes.ToBitmapImage();
            }
            
            // HasImage also depends on ImageData, so a change here must notify bindings.
            photoCapture.RaisePropertyChanged("HasImage");
        }
        
        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }
        
        public static void OnZoomChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PhotoCapture photoCapture = (PhotoCapture)sender;
            // The scale factor is 1 + Zoom/100, so at -100 or below the size would be zero or
            // negative; such values leave the layout unchanged.
            if (photoCapture.Zoom > -100)
            {
                photoCapture.Image.Height = photoCapture.PixelHeight * (1 + photoCapture.Zoom / 100);
                photoCapture.Image.Width = photoCapture.PixelWidth * (1 + photoCapture.Zoom / 100);
                
                // Re-centres the scaled image in the canvas; any drag offset is applied separately
                // through RenderTransform.
                Canvas.SetLeft(photoCapture.Image, (photoCapture.Canvas.ActualWidth - photoCapture.Image.Width) / 2);
                Canvas.SetTop(photoCapture.Image, (photoCapture.Canvas.ActualHeight - photoCapture.Image.Height) / 2);
            }
        }
        
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        
        private static void OnImageSourceChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PhotoCapture photoCapture = (PhotoCapture)sender;
            if (args.NewValue as BitmapSource != null)
            {
                Canvas.SetLeft(photoCapture.Image, (photoCapture.Canvas.ActualWidth - photoCapture.Image.Width) / 2);
                Canvas.SetTop(photoCapture.Image, (photoCapture.Canvas.ActualHeight - photoCapture.Image.Height) / 2);
            }
        }
        
        public bool HasImage => State == PhotoCaptureState.DisplayPhoto && ImageData != null;

        /// <summary>
        /// Drag offset in screen units from the centred position; Crop divides it by the zoom
        /// factor to get source pixels.
        /// </summary>
        private double X { get; set; }

        private double Y { get; set; }

        private bool IsSelected { get; set; }

        /// <summary>
        /// Where the mouse grabbed the image, relative to the image, so the image does not jump to
        /// the cursor.
        /// </summary>
        private Point Point { get; set; }

        #endregion Properties
        
        #region Public Methods
        
        public PhotoCapture()
        {
            InitializeComponent();
            // Assigns the packaged placeholder through PhotoCaptureControl before any ImageData is
            // set.
            PhotoCaptureControl.ImageSource = BitmapImageExtensions.ToBitmapImage(GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png")));
        }
        
        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(Image, (Canvas.ActualWidth - Image.Width) / 2);
            Canvas.SetTop(Image, (Canvas.ActualHeight - Image.Height) / 2);
        }
        
        public void StartMove(object sender, MouseButtonEventArgs e)
        {
            IsSelected = true;
            Point = e.GetPosition(Image);
            // Capturing the mouse keeps Dragging and EndMove firing when the cursor leaves the
            // image.
            Image.CaptureMouse();
            Image.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(EndMove), false);
        }
        
        public void Dragging(object sender, MouseEventArgs e)
        {
            if (IsSelected)
            {
                double x = (Canvas.ActualWidth - Image.Width) / 2;
                double y = (Canvas.ActualHeight - Image.Height) / 2;
                // The offset is measured from the centred position, which matches the Canvas.Left
                // and Canvas.Top set by OnZoomChanged.
                X = e.GetPosition(Canvas).X - x - Point.X;
                Y = e.GetPosition(Canvas).Y - y - Point.Y;
                Image.RenderTransform = new TranslateTransform {X = X, Y = Y };
            }
        }
        
        public void EndMove(object sender, MouseButtonEventArgs e)
        {
            IsSelected = false;
            Image.ReleaseMouseCapture();
        }
        
        private void Upload(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = $"{Properties.Resources.Images + " (*.jpg, *.png, *.bmp)"}|*.jpg;*.png;*.bmp"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // The file bytes and their extension go through GlobalContext.FixImageRotation
                // before decoding.
                PhotoCaptureControl.Image.Source = GlobalContext.FixImageRotation(File.ReadAllBytes(openFileDialog.FileName), Path.GetExtension(openFileDialog.FileName)).ToBitmapImage();
                // Images with 8 bits per pixel are rejected with an error message and never enter
                // cropping.
                if(((BitmapSource)this.Image.Source).Format.BitsPerPixel != 8) // support PngBgr32 and PngBgra32 only, does not support PngGray8 and PngIndexed4
        {
                    PixelHeight = ((BitmapImage)PhotoCaptureControl.Image.Source).PixelHeight;
                    PixelWidth = ((BitmapImage)PhotoCaptureControl.Image.Source).PixelWidth;
                    Cropping();
                }
                else
                {
                    DXMessageBox.Show(Properties.Resources.Unable_to_add_photo_because_it_is_encoded_in_an_unsupported_format ?? "", Properties.Resources.Identification_Photo, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        private void Webcam(object sender, RoutedEventArgs e)
        {
            CameraControl.Start();
            State = PhotoCaptureState.Webcam;
        }

        private void Capture(object sender, RoutedEventArgs e)
        {
            // A null snapshot returns to DisplayPhoto without a crop.
            var snapshot = CameraControl.TakeSnapshot();
            if (snapshot != null)
            {
                PhotoCaptureControl.Image.Source = snapshot;
                PixelHeight = ((BitmapImage)PhotoCaptureControl.Image.Source).PixelHeight;
                PixelWidth = ((BitmapImage)PhotoCaptureControl.Image.Source).PixelWidth;
                CameraControl.Stop();
                
                Cropping();
            }
            else
            {
                State = PhotoCaptureState.DisplayPhoto;
            }
        }
        
        private void Cropping()
        {
            State = PhotoCaptureState.Cropping;
            // The longer side is fitted to the frame. For example, 600x800 gives (200/800 - 1) *
            // 100 = -75, so the image shows at 150x200. For 1000x600, (142/1000 - 1) * 100 = -85.8
            // gives 142x85.2.
            Zoom = PixelHeight > PixelWidth ? ((double)CropHeight / PixelHeight - 1) * 100 : ((double)CropWidth / PixelWidth - 1) * 100;
            // The callback is called directly so the size and centring update even when the
            // computed Zoom equals the current value and no change event fires.
            OnZoomChanged(this, default(DependencyPropertyChangedEventArgs));
        }

        private void Crop(object sender, RoutedEventArgs e)
        {
            try
            {
                // Maps the frame back to source pixels. At Zoom -75 the factor is 0.25, so the
                // frame covers 568x800 source pixels.
                int width = (int)(CropWidth / (1 + Zoom / 100));
                int height = (int)(CropHeight / (1 + Zoom / 100));
                BitmapSource source = (BitmapSource)Image.Source;
                // Centres the region on the source and shifts it by the drag offset. At factor
                // 0.25 on a 600-wide image, x = (600-568)*0.5 - 4X = 16 - 4X.
                int x = (int)((source.PixelWidth - width) * 0.5 - X / (1 + Zoom / 100));
                int y = (int)((source.PixelHeight - height) * 0.5 - Y / (1 + Zoom / 100));
                WriteableBitmap cropped = new WriteableBitmap(source).Crop(x, y, width, height);
                // Uses the smaller ratio so both sides reach at least 284x400 while keeping the
                // aspect ratio. For 568x800 the scale is 2, which gives 284x400.
                double scale = Math.Min(cropped.PixelWidth / 284d, cropped.PixelHeight / 400d);
                ImageData = cropped.Resize((int)(cropped.PixelWidth / scale), (int)(cropped.PixelHeight / scale), WriteableBitmapExtensions.Interpolation.Bilinear).ToPngBytes();
                
                // Resets zoom, offset and transform so the next image starts centred at its native
                // size.
                Zoom = 0;
                X = 0;
                Y = 0;
                Image.RenderTransform = new TranslateTransform {X = X, Y = Y };

                State = PhotoCaptureState.DisplayPhoto;
            }
            catch
            {
                // User tried to crop the image incorrectly
            }
        }
        
        private void Discard(object sender, RoutedEventArgs e)
        {
            // Goes through OnImageDataChanged, which shows the placeholder and refreshes HasImage.
            ImageData = null;
        }
        
        private void Save(object sender, ItemClickEventArgs e)
        {
            SaveFileDialog fileDialogue = new SaveFileDialog
            {
                DefaultExt = "jpg",
                Filter = "JPEG (*.jpg;*.jpeg;*.jpe;*.jfif)|*.jpg;*.jpeg;*.jpe;*.jfif"
            };

            if (fileDialogue.ShowDialog() == true)
            {
                // Writes the stored ImageData bytes unchanged to the chosen path.
                File.WriteAllBytes(fileDialogue.FileName, ImageData);
            }
        }
        
        #endregion Public Methods
        
        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Implementation
    }
}
