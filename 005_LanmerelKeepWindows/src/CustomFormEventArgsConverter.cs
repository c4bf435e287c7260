using DevExpress.Mvvm.UI;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides conversion of event arguments from a MouseButtonEventArgs to the event sender
    /// </summary>
    public class CustomFormEventArgsConverter : EventArgsConverterBase<MouseButtonEventArgs>
    {
        /// <summary>
        /// Provides conversion from event arguments to event sender
        /// </summary>
        /// <param name="sender">objects that contains the events of which arguments are associated with a MouseButtonEventArgs</param>
        /// <param name="args">Associated with a MouseButtonEventArgs</param>
        /// <returns></returns>
        protected override object Convert(object sender, MouseButtonEventArgs args)
        {
            // Uses the original source rather than the sender so the clicked inner element's data
            // context is found; returns null when that element is not a FrameworkElement or its
            // context is another type.
            return (args.OriginalSource as FrameworkElement)?.DataContext as CustomFormControlViewModel;
        }
    }
}
