/*
 * Runs a modal choice between the Main and Reader firmware packages and returns the view model so
 * the caller can read Main, Reader and IsCanceled. Ok closes the window only when at least one
 * package is ticked. IsCanceled starts true, so any other way of closing reports cancelled.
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
	public class SelectAdFirmwareViewModel : BindableBase
	{
		public virtual bool Main { get; set; }
		public virtual bool Reader { get; set; }
		/// <summary>
		/// Computed as the opposite of Main, so it refreshes only when OnAdFirmwareSelected raises
		/// it.
		/// </summary>
		public virtual bool MainSelected
		{
			get
			{
				return !Main;
			}
		}
		public virtual bool ReaderSelected
		{
			get
			{
				return !Reader;
			}
		}

		public bool IsCanceled { get; set; } = true;

		private SelectAdFirmwareView SelectSeriesView { get; set; }

		public static SelectAdFirmwareViewModel ShowDialog()
		{
			SelectAdFirmwareViewModel view = ViewModelSource.Create<SelectAdFirmwareViewModel>(() => new SelectAdFirmwareViewModel());
			view.SelectSeriesView = new SelectAdFirmwareView { Owner = GlobalContext.MainView, Title = Resources.Select_Firmware_Package };
			view.SelectSeriesView.DataContext = view;
			view.SelectSeriesView.ShowDialog();
			return view;
		}

		public void Ok()
		{
			// Set before the check, so it turns true even when Ok leaves the window open.
			IsSubmitting = true;

			if (Main || Reader)
			{
				IsCanceled = false;
				SelectSeriesView.Close();
			}
		}

		public virtual void OnAdFirmwareSelected()
		{
			RaisePropertyChanged(() => MainSelected);
			RaisePropertyChanged(() => ReaderSelected);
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
