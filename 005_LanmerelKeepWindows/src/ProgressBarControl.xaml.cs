/*
 * Declares a progress view that holds only its generated components, and a view model whose totals
 * and text are stored through the base class's property helpers, plus a cancellation source for
 * the running work.
 */
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ProgressBarControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
        }
    }

    public class ProgressBarViewModel : ItemViewModel
    {
        /// <summary>
        /// A plain auto-property, so unlike the members below it does not pass through SetProperty.
        /// </summary>
        public CancellationTokenSource Token { get; set; }

        public virtual double TotalEntries
        {
            get => GetProperty(() => TotalEntries);
            set => SetProperty(() => TotalEntries, value);
        }

        public virtual long ProgressTotal
        {
            get => GetProperty(() => ProgressTotal);
            set => SetProperty(() => ProgressTotal, value);
        }

        public virtual string State
        {
            get => GetProperty(() => State);
            set => SetProperty(() => State, value);
        }

        public virtual string Remaining
        {
            get => GetProperty(() => Remaining);
            set => SetProperty(() => Remaining, value);
        }
    }
}
