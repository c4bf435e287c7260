/*
 * A WPF Viewbox-based badge control that exposes dependency properties for its field collection,
 * size, expressions, selection state, border and background so markup can bind to them. Only the
 * border thickness has a change callback, and it splits one number across the Border and
 * InnerBorder elements from the markup. When an Image inside the badge loads, its photo-field view
 * model receives that Image, but only if it has none yet.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for Badge.xaml
    /// </summary>

    public partial class Badge : Viewbox
    {
        #region BadgeTypeFields

        /// <summary>
        /// Holds items typed by the IDragResize interface; the default is null, so an unbound badge
        /// has no collection at all.
        /// </summary>
        public static readonly DependencyProperty BadgeTypeFieldsProperty = DependencyProperty.Register("BadgeTypeFields", typeof(ObservableCollection<IDragResize>),
       typeof(Badge), new PropertyMetadata(null));
        public ObservableCollection<IDragResize> BadgeTypeFields
        {
            get
            {
                return (ObservableCollection<IDragResize>)GetValue(BadgeTypeFieldsProperty);
            }
            set
            {
                SetValue(BadgeTypeFieldsProperty, value);
            }
        }

        #endregion

        #region BadgeWidth

        public static readonly DependencyProperty BadgeWidthProperty = DependencyProperty.Register("BadgeWidth", typeof(double),
         typeof(Badge), new PropertyMetadata(null));
        public double BadgeWidth
        {
            get
            {
                return (double)GetValue(BadgeWidthProperty);
            }
            set
            {
                SetValue(BadgeWidthProperty, value);
            }
        }

        #endregion

        #region BadgeHeight

        public static readonly DependencyProperty BadgeHeightProperty = DependencyProperty.Register("BadgeHeight", typeof(double),
         typeof(Badge), new PropertyMetadata(null));

        public double BadgeHeight
        {
            get
            {
                return (double)GetValue(BadgeHeightProperty);
            }
            set
            {
                SetValue(BadgeHeightProperty, value);
            }
        }

        #endregion

        #region Expressions

        public static readonly DependencyProperty ExpressionsProperty = DependencyProperty.Register("Expressions", typeof(ObservableCollection<ExpressionModel>),
         typeof(Badge), new PropertyMetadata(null));

        public ObservableCollection<ExpressionModel> Expressions
        {
            get
            {
                return (ObservableCollection<ExpressionModel>)GetValue(ExpressionsProperty);
            }
            set
            {
                SetValue(ExpressionsProperty, value);
            }
        }

        #endregion

        #region IsSelected

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
         typeof(Badge), new PropertyMetadata(null));

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        #endregion

        #region BorderThickness

        /// <summary>
        /// The metadata takes only a callback, so the default is 0.0, and every change, including
        /// one from a binding, runs OnBorderThicknessChanged.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(double), typeof(Badge), new PropertyMetadata(OnBorderThicknessChanged));
        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }
        /// <summary>
        /// Caps the outer Border at 10 and puts the rest on InnerBorder plus one: 14 gives Border
        /// 10 and InnerBorder 5, exactly 10 gives 10 and 1, 6 gives 6 and 0, and a negative value
        /// such as -3 is clamped to 0 on Border. The value is read back through the property, which
        /// already holds e.NewValue when the callback runs.
        /// </summary>
        private static void OnBorderThicknessChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (Badge)target;

            if (control.BorderThickness >= 10)
            {
                control.Border.BorderThickness = new Thickness(10);
                control.InnerBorder.BorderThickness = new Thickness(control.BorderThickness + 1 - 10);
            }
            else
            {
                control.Border.BorderThickness = new Thickness(control.BorderThickness < 0 ? 0 : control.BorderThickness);
                control.InnerBorder.BorderThickness = new Thickness(0);
            }
        }

        #endregion

        #region BorderBrush

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush),
         typeof(Badge), new PropertyMetadata(null));

        public Brush BorderBrush
        {
            get
            {
                return (Brush)GetValue(BorderBrushProperty);
            }
            set
            {
                SetValue(BorderBrushProperty, value);
            }
        }

        #endregion

        #region BackgroundColor

        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register("BackgroundColor", typeof(Brush),
         typeof(Badge), new PropertyMetadata(null));

        public Brush BackgroundColor
        {
            get
            {
                return (Brush)GetValue(BackgroundColorProperty);
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }
        #endregion



        public Badge()
        {
            // Creates the named Border and InnerBorder elements that the thickness callback writes
            // to.
            InitializeComponent();
        }

        /// <summary>
        /// Hands the Image to its BadgeTypeIdPhotoFieldViewModel data context only while that view
        /// model has no VisualImage, so the first image assigned stays in place. Senders that are
        /// not Images, or that have another kind of data context, are ignored, and the event
        /// arguments are never read.
        /// </summary>
        private void UpdateBadgePhoto(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image image)
            {
                if (image.DataContext is BadgeTypeIdPhotoFieldViewModel photoField)
                {
                    if (photoField.VisualImage == null)
                    {
                        photoField.VisualImage = image;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the photo handler on load with a synthesized left-button argument at timestamp 0.
        /// The argument only satisfies the signature, so the photo field gets its image without any
        /// click.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateBadgePhoto(sender, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }


    }
}
