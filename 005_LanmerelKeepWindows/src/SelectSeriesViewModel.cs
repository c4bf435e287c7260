/*
 * Runs a modal choice between the Series2 and Series3 downstream series and returns the view model
 * so the caller can read both flags and IsCanceled. The window cannot be confirmed with neither
 * series ticked. The two Selected properties report each flag inverted.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModule;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
	public class SelectSeriesViewModel : BindableBase
	{
		public virtual bool Series3 { get; set; }
		public virtual bool Series2 { get; set; }
		/// <summary>
		/// Always the opposite of Series3. Being computed, it refreshes only when OnSeriesSelected
		/// raises it.
		/// </summary>
		public virtual bool Series3Selected
		{
			get
			{
				return !Series3;
			}
		}
		public virtual bool Series2Selected
		{
			get
			{
				return !Series2;
			}
		}

		/// <summary>
		/// Stays true until Ok closes the window, so closing the window without Ok reports cancelled.
		/// </summary>
		public bool IsCanceled { get; set; }

		private SelectSeriesView SelectSeriesView
		{
			get;
			set;
		}

		public static SelectSeriesViewModel ShowDialog()
		{
			SelectSeriesViewModel view = ViewModelSource.Create<SelectSeriesViewModel>(() => new SelectSeriesViewModel());
			view.IsCanceled = true;
			view.SelectSeriesView = new SelectSeriesView { Owner = GlobalContext.MainView, Title = Resources.Select_Downstream_Series };
			view.SelectSeriesView.DataContext = view;
			view.SelectSeriesView.ShowDialog();
			return view;
		}

		public void Ok()
		{
			// Set before the check, so it turns true even when Ok leaves the window open.
			IsSubmitting = true;

			// Ok only closes once at least one series is checked, and then clears IsCanceled.
			if (Series2 || Series3)
			{
				IsCanceled = false;
				this.SelectSeriesView.Close();
			}
		}

		/// <summary>
		/// Raises both Selected properties together, because each is derived from a flag that the
		/// POCO proxy announces only under the flag's own name.
		/// </summary>
		public virtual void OnSeriesSelected()
		{
			RaisePropertyChanged(() => Series2Selected);
			RaisePropertyChanged(() => Series3Selected);
		}

		public void Cancel()
		{
			IsCanceled = true;
			SelectSeriesView.Close();
		}

		private bool isSubmitting;

		public bool IsSubmitting
		{
			get { return isSubmitting; }
			set
			{
				isSubmitting = value;

				RaisePropertyChanged(() => IsSubmitting);
			}
		}
	}
}
