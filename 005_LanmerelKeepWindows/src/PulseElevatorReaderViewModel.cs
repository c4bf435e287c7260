/*
 * Opens a modeless dialog where the user picks one floor of an elevator reader, or all floors, and
 * publishes a pulse command for that choice. Initialize loads the instance settings before the
 * floor list, because the floor count for some elevator types comes from those settings. The floor
 * list joins the floor objects that reference the reader with numbered entries for every remaining
 * floor. Send sets IsSubmitting before it checks HasErrors, because GetErrors reports a missing
 * floor only while a submit is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Office.Utils;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows {
	/// <summary>
	/// Implements INotifyDataErrorInfo so that the view can show the missing-floor message on the
	/// Floor binding.
	/// </summary>
	public class PulseElevatorReaderViewModel : PanelViewModel, INotifyDataErrorInfo {
		private PulseElevatorReaderView PulseElevatorReaderView { get; set; }

		public DorveviaReaderInfo Reader { get; set; }

		public virtual TwoWayBindableTuple<int, string> Floor { get; set; }
		public virtual int NumberOfFloors { get; set; }
		public virtual ObservableCollection<TwoWayBindableTuple<int, string>> FloorNames { get; set; } = new ObservableCollection<TwoWayBindableTuple<int, string>>();

		public virtual InstanceSettingsInfo Settings { get; set; }
		private bool isSubmitting;
		public bool IsSubmitting {
			get {
				return this.isSubmitting;
			}
			// The setter also raises a change for Floor so that bound editors query GetErrors
			// again. This makes the Floor error appear only once submitting starts.
			set {
				this.isSubmitting = value;
				this.RaisePropertyChanged(() => this.IsSubmitting);
				this.RaisePropertyChanged(() => this.Floor);
			}
		}

		public virtual bool PulseAllFloors { get; set; }

		/// <summary>
		/// The view model is created through ViewModelSource, so its virtual properties raise
		/// change notifications. The view is opened with Show, which means this method returns
		/// while the window is still open.
		/// </summary>
		public static PulseElevatorReaderViewModel ShowDialog(FolderInfo folder, DorveviaReaderInfo reader) {
			var viewModel = ViewModelSource.Create(() => new PulseElevatorReaderViewModel());
			viewModel.Folder = folder;
			viewModel.Reader = reader;
			viewModel.PulseElevatorReaderView = new PulseElevatorReaderView { Owner = GlobalContext.MainView };
			viewModel.PulseElevatorReaderView.DataContext = viewModel;
			viewModel.PulseElevatorReaderView.Show();
			return viewModel;
		}

		protected override async Task Initialize() {
			await this.LoadSettings();
			await LoadFloorNames();
		}

		public async Task Send() {
			try {
				IsSubmitting = true;
				if (!HasErrors) {
					// A floor of 0 in the command means all floors. When PulseAllFloors is true
					// the value is 0 whatever floor is selected; otherwise it is the Item of the
					// selected tuple.
					var command = new { Reader.CommonName, Reader.Key, Reader.ControllerCommonName, Reader.ControllerKey, Floor = PulseAllFloors ? 0 : Floor.Item };
					var log = new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-pulse" };
					// The event is linked to the reader's controller and to the reader itself.
					// Single throws when the reader has no Controller link, or more than one; the
					// catch below shows that error to the user.
					await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", log, DateTime.UtcNow, command, new ObjectLinkItem[] {
				Reader.ObjectLinks.Single(x => x.Relation == "Controller"), Reader.AsObjectLink("Reader")
			});
					// The window closes only after a successful publish. When validation fails or
					// the call throws, the dialog stays open.
					this.PulseElevatorReaderView.Close();
				}
			} catch (Exception ex) {
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PulseElevatorReaderViewModel), nameof(Send)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}

		public async Task LoadSettings() {
			try {
				// A failure here is logged but not shown. Settings then stays null, and
				// LoadFloorNames falls back to 128 floors for the elevator types that rely on
				// settings.
				this.Settings = await GlobalContext.Client.GetSettingsForInstance(await GlobalContext.GetInstanceForFolder(this.Folder));
			} catch(Exception ex) { GlobalContext.HandleException(ex, nameof (PulseElevatorReaderViewModel), nameof (LoadSettings)); }
		}

		public async Task LoadFloorNames() {
			try {
				// Each floor object that references the reader becomes a tuple labelled with its
				// name. Its number is read from the metadata of its ElevatorReader link to this
				// reader, and is 0 when there is no such link.
				var floors = (await GlobalContext.Client.GetReferencingObjectsAsync<FloorInfo>(Reader)).Select(x => new TwoWayBindableTuple<int, string>() {
					Label = x.CommonName,
					Item = x.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == Reader.Key)?.MetaDataBson.FromBson<FloorStatus>().Floor ?? 0
				}).ToList();
				// For the Ultralight, VR20 and VR40 types the floor count is MaxElevatorFloors, or
				// 128 when settings are missing. Other types use the reader's own count, and a
				// null count gives 0 and an empty range.
				this.NumberOfFloors = (Reader.ElevatorType == DorveviaElevatorType.Ultralight || Reader.ElevatorType == DorveviaElevatorType.VR20 || Reader.ElevatorType == DorveviaElevatorType.VR40) ? (this.Settings?.MaxElevatorFloors ?? 128) : Reader.NumberOfFloors.GetValueOrDefault();
				// This fills the gaps with numbered placeholders. Example: with 4 floors and one
				// named floor "Lobby" at 2, it adds 1, 3 and 4, and the sorted list becomes 1,
				// Lobby, 3, 4.
				foreach (int i in Enumerable.Range(1, this.NumberOfFloors))
					if (floors.All(x => x.Item != i))
						floors.Add(new TwoWayBindableTuple<int, string> { Item = i, Label = i.ToString() });
				this.FloorNames = new ObservableCollection<TwoWayBindableTuple<int, string>>(floors.OrderBy(x => x.Item));
				// Floor 1 is preselected. Floor is null when no entry is numbered 1, for example
				// when the count is 0 and there are no named floors.
				this.Floor = this.FloorNames.SingleOrDefault(x => x.Item == 1);
			} catch (Exception ex) { GlobalContext.HandleException(ex, nameof (PulseElevatorReaderViewModel), nameof (LoadFloorNames)); }
		}

		public void Cancel() {
			this.PulseElevatorReaderView.Close();
		}

		/// <summary>
		/// Only a null name or "Floor" is checked. HasErrors passes null to get the whole-object
		/// result.
		/// </summary>
		public IEnumerable GetErrors(string propertyName) {
			if (propertyName != null && propertyName != nameof(Floor))
				return null;
			if (IsSubmitting && !this.PulseAllFloors && this.Floor == null)
				return new string[] { Resources.Please_Enter_a_Floor_Name };
			return null;
		}

		public bool HasErrors => this.GetErrors(null) != null;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
	}
}
