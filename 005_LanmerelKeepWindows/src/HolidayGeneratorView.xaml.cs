/*
 * Code-behind for the holiday generator view: focuses the text box on opening and validates the
 * year entry.
 */
using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class HolidayGeneratorView
    {
        public HolidayGeneratorView()
        {
            InitializeComponent();
            TextBox.Focus();
        }

        #region -Validation-

        private void YearBox_Validate(object sender, ValidationEventArgs e)
        {
            // A null value is accepted without marking an error.
            if (e.Value == null)
            {
                return;
            }

            // Accepts whole years from the current year up to 25 years ahead, capped at 9999. If
            // the current year is Y, then Y through Y+25 pass, while Y-1, Y+26 and non-numeric
            // text fail.
            if (int.TryParse(e?.Value.ToString() ?? "", out var parsedValue)
                && parsedValue <= 9999
                && DateTime.Today.Year <= parsedValue
                && DateTime.Today.Year + 25 >= parsedValue)
            {
                return;
            }

            e.IsValid = false;
            e.ErrorType = ErrorType.Default;
            e.ErrorContent = $"{Properties.Resources.Please_enter_a_valid_year_between} {DateTime.Today.Year}-{DateTime.Today.Year + 25}";
        }

        #endregion -Validation-
    }
}
