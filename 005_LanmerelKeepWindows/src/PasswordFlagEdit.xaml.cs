/*
 * Keeps a PasswordComplexity flags value and four check boxes in step both ways: setting the
 * dependency property updates the boxes, and editing any box rebuilds the flags from all four. The
 * shared PasswordComplexityChanging switch stops the box updates made from the property from being
 * written back into it.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PasswordFlagEdit
    {
        public static readonly DependencyProperty PasswordComplexityFlagProperty = DependencyProperty.Register(
            "PasswordComplexityFlag", typeof(PasswordComplexity), typeof(PasswordFlagEdit),
            new PropertyMetadata(PasswordComplexity.None, OnPasswordComplexityChanged));

        public PasswordComplexity PasswordComplexityFlag
        {
            get => (PasswordComplexity)GetValue(PasswordComplexityFlagProperty);
            set => SetValue(PasswordComplexityFlagProperty, value);
        }

        /// <summary>
        /// Raises PasswordComplexityChanging while it sets the boxes so that FlagChanged ignores
        /// the edit events those sets cause; without it, each box change would rewrite the property
        /// from a half-updated set of boxes.
        /// </summary>
        private static void OnPasswordComplexityChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((PasswordFlagEdit)target).PasswordComplexityChanging = true;
            ((PasswordFlagEdit)target).RequiresLower.IsChecked = ((PasswordFlagEdit)target).PasswordComplexityFlag.HasFlag(PasswordComplexity.Lower);
            ((PasswordFlagEdit)target).RequiresUpper.IsChecked = ((PasswordFlagEdit)target).PasswordComplexityFlag.HasFlag(PasswordComplexity.Upper);
            ((PasswordFlagEdit)target).RequiresSpecial.IsChecked = ((PasswordFlagEdit)target).PasswordComplexityFlag.HasFlag(PasswordComplexity.Special);
            ((PasswordFlagEdit)target).RequiresNumber.IsChecked = ((PasswordFlagEdit)target).PasswordComplexityFlag.HasFlag(PasswordComplexity.Number);

            ((PasswordFlagEdit)target).PasswordComplexityChanging = false;
        }

        public bool PasswordComplexityChanging { get; set; }
        public PasswordFlagEdit()
        {
            InitializeComponent();
        }

        private void FlagChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (!this.PasswordComplexityChanging)
            {
                // A box that is unchecked or null counts as not required; for example, only Upper
                // and Number checked gives Upper | Number.
                var val = (RequiresUpper.IsChecked.GetValueOrDefault() ? PasswordComplexity.Upper : 0) |
                                       (RequiresLower.IsChecked.GetValueOrDefault() ? PasswordComplexity.Lower : 0) |
                                       (RequiresNumber.IsChecked.GetValueOrDefault() ? PasswordComplexity.Number : 0) |
                                       (RequiresSpecial.IsChecked.GetValueOrDefault() ? PasswordComplexity.Special : 0);
                // With no box checked the combined value is 0, which is stored as
                // PasswordComplexity.None; storing the new value calls OnPasswordComplexityChanged
                // again, which sets the boxes to what they already show.
                this.PasswordComplexityFlag = val == 0 ? PasswordComplexity.None : val;
            }
        }
    }
}
