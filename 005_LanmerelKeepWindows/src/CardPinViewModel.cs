/*
 * Backs a modal dialog that edits a card assignment's PIN. ShowDialog builds the view model and
 * view and returns once the dialog closes. Initialize reads the PIN length set for the folder's
 * instance, and that length sizes the PINs GeneratePin requests. Ok copies the PIN back to the
 * assignment when it is empty or valid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class CardPinViewModel : PanelViewModel, INotifyDataErrorInfo
	{
		public CardPinView CardPinView
		{
			get;
			set;
		}

		private CardAssignmentViewModel CardAssignment { get; set; }
		/// <summary>
		/// Four digits unless Initialize finds an instance setting; any lookup failure keeps this
		/// default.
		/// </summary>
		private int PinLength { get; set; } = 4;
		public virtual string PinCode { get; set; }
		public virtual bool ShowPinCode { get; set; }
		public void ToggleShowPinCode() => ShowPinCode = !ShowPinCode;

		public static CardPinViewModel ShowDialog(FolderInfo folder, CardAssignmentViewModel cardAssignment)
		{
			var tenantDetailsViewModel = ViewModelSource.Create(() => new CardPinViewModel());
			tenantDetailsViewModel.Folder = folder;
			tenantDetailsViewModel.CardAssignment = cardAssignment;
			tenantDetailsViewModel.PinCode = cardAssignment.PinCode;
			// With no existing PIN the field starts visible; an existing PIN starts masked.
			tenantDetailsViewModel.ShowPinCode = cardAssignment.PinCode == null;
			tenantDetailsViewModel.CardPinView = new CardPinView() { Owner = GlobalContext.MainView, Title = "Modify PIN" };
			tenantDetailsViewModel.CardPinView.DataContext = tenantDetailsViewModel;

			tenantDetailsViewModel.CardPinView.ShowDialog();

			return tenantDetailsViewModel;
		}

		protected override async Task Initialize()
		{
			try
			{
				// A non-shared instance folder is its own scope; otherwise the single connected
				// InstanceScope object is used, and more than one makes SingleOrDefault throw into
				// the catch.
				var inst = Folder is InstanceInfo ii && !ii.IsSharedInstance()
					? ii
					: (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope")).OfType<InstanceInfo>().SingleOrDefault();

				if (inst != null)
					PinLength = (await GlobalContext.Client.GetSettingsForInstance(inst)).PinLength;
			}
			catch { }
		}


		public async void GeneratePin()
		{
			try
			{

				// The upper bound is the largest PIN of PinLength digits: for 4 it is 10^4 - 1 =
				// 9999, so values run 1..9999.
				var randomPin = await GlobalContext.Client.GetRandomPinAsync(
					Folder,
					1,
					(long)Math.Pow(10, PinLength) - 1);

				// Padding keeps the length fixed, e.g. 42 becomes "0042"; a failed request leaves
				// PinCode unchanged.
				PinCode = randomPin.ToString().PadLeft(PinLength, '0');
			}
			catch { }

		}

		public void Ok()
		{
			IsSubmitting = true;
			// An empty PIN clears the assignment's PIN; such a value also fails int.TryParse, so
			// the branch below is skipped.
			if (PinCode == "" || PinCode == null)
			{
				CardAssignment.PinCode = null;
				CardPinView.Close();
			}
			if (!HasErrors)
			{
				CardAssignment.PinCode = PinCode;
				CardPinView.Close();
			}
		}

		public void Cancel()
		{
			CardPinView.Close();
		}


		#region IsSubmitting + Validation
		private bool isSubmitting;
		public bool IsSubmitting { get => isSubmitting; set { isSubmitting = value; RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => PinCode); } }
		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName == null || propertyName == "PinCode")
			{
				// Errors appear only after a submit; a PIN is accepted when int.TryParse reads it,
				// so a value beyond the Int32 range counts as non-numeric.
				if (IsSubmitting && !int.TryParse(PinCode, out int result))
				{
					return new[] { Properties.Resources.PIN_code_must_be_numeric };
				}
			}

			return null;
		}
		public bool HasErrors => GetErrors(null) != null;
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
		void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

		#endregion
	}
}
