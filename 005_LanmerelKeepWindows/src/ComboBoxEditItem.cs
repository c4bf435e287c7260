/*
 * Combo box entry whose Content is a WPF dependency property, so it supports binding and change
 * notification; Image, Tag and IsVisible are plain properties and raise no notifications.
 */
using System.Windows;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class ComboBoxEditItem : DependencyObject
    {
        /// <summary>
        /// Registered with a null default, so Content reads null until it is set.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(Lanmerel.Keep.Windows.ComboBoxEditItem), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public System.Windows.Media.ImageSource Image { get; set; }

        public object Tag { get; set; }

        public bool IsVisible { get; set; }
    }
}
