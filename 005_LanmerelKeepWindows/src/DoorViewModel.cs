/*
 * Edits one door item in a document panel and saves it through GlobalContext.Client. Create builds
 * the view model with its folder, controller and reader, and Initialize then loads the item,
 * closing the document if that fails. Property edits go to the wrapped item, and CommonName
 * changes set the caption. Saving turns on IsSubmitting so the INotifyDataErrorInfo members flag a
 * blank CommonName, then adds or updates the door and broadcasts RefreshRequired.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.ComponentModel.DataAnnotations;
using DevExpress.Xpf.Docking;
using System.Collections;

namespace Lanmerel.Keep.Windows
{
  public class DoorViewModel : DocumentViewModel<iStarDoorInfo>, INotifyDataErrorInfo
  {
    /// <summary>
    /// Each property reads and writes the wrapped door item through the base helpers, keyed by the
    /// property named in the lambda.
    /// </summary>
    public int ShuntTime { get => GetItemProperty<int>(() => ShuntTime); set => SetItemProperty<int>(() => ShuntTime, value); }
    public int UnlockTime { get => GetItemProperty<int>(() => UnlockTime); set => SetItemProperty<int>(() => UnlockTime, value); }
    public int RelockDelay { get => GetItemProperty<int>(() => RelockDelay); set => SetItemProperty<int>(() => RelockDelay, value); }
    public int DoorCloseDebounceTime { get => GetItemProperty<int>(() => DoorCloseDebounceTime); set => SetItemProperty<int>(() => DoorCloseDebounceTime, value); }
    public int DoorOpenGraceTime { get => GetItemProperty<int>(() => DoorOpenGraceTime); set => SetItemProperty<int>(() => DoorOpenGraceTime, value); }
    public int DoorUnlockGraceTime { get => GetItemProperty<int>(() => DoorUnlockGraceTime); set => SetItemProperty<int>(() => DoorUnlockGraceTime, value); }
    public int AltShuntTime { get => GetItemProperty<int>(() => AltShuntTime); set => SetItemProperty<int>(() => AltShuntTime, value); }

    public bool IsGroup { get => GetItemProperty<bool>(() => IsGroup); set => SetItemProperty<bool>(() => IsGroup, value); }
    public bool IsContinuousActive { get => GetItemProperty<bool>(() => IsContinuousActive); set => SetItemProperty<bool>(() => IsContinuousActive, value); }
    public bool UnlockOnRTE { get => GetItemProperty<bool>(() => UnlockOnRTE); set => SetItemProperty<bool>(() => UnlockOnRTE, value); }
    public bool ShuntOnRTE { get => GetItemProperty<bool>(() => ShuntOnRTE); set => SetItemProperty<bool>(() => ShuntOnRTE, value); }
    public bool NonAlarmToHost { get => GetItemProperty<bool>(() => NonAlarmToHost); set => SetItemProperty<bool>(() => NonAlarmToHost, value); }

    public iStarControllerInfo Controller { get; set; }
    public iStarReaderInfo Reader { get; set; }

    /// <summary>
    /// True while the document is active but Initialize has not finished.
    /// </summary>
    public override bool ShowLoading {
      get { return IsActive && !IsInitialized; }
    }
    public DoorViewModel(iStarDoorInfo item) : base(item) {
    }
    public static Task<DoorViewModel> Create(FolderInfo folder, iStarControllerInfo controller, iStarReaderInfo reader, iStarDoorInfo door) {
      // ViewModelSource.Create builds the DevExpress POCO subclass that adds change notification
      // to this type.
      var vm = ViewModelSource.Create(() => new DoorViewModel(door));
      vm.Folder = folder;
      vm.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/door.png"));
      vm.Controller = controller;
      vm.Reader = reader;
      // Cleared after all the assignments so a newly built view model starts as unchanged.
      vm.IsDirty = false;

      return Task.FromResult(vm);
    }
    protected override async Task Initialize() {
      try {
        await Task.WhenAll(
          LoadItem());
      }
      catch (Exception ex) {
        // Shows the formatted error and closes the document, so a door that failed to load is not
        // left open for editing.
        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(DoorViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        Close();
      }
    }
    protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(CommonName):
          // A blank or whitespace-only name falls back to the New and Door resources joined
          // without a separator.
          Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New + Properties.Resources.Door;
          break;
        default:
          break;
      }
      base.OnPropertyChanged(sender, e);
    }
    [Display(AutoGenerateField = false)]
    public override async Task Saving() {
      try {
        // Must be set before HasErrors is read, since GetErrors reports a missing name only while
        // submitting.
        IsSubmitting = true;
        if (!HasErrors) {
          // An empty Href means the door has no server copy yet, so it is added rather than
          // updated.
          if (string.IsNullOrEmpty(Href)) {
            if ((Controller != null) && (Reader != null)) {
              // The added door replaces Item, so the links below use the object the server
              // returned.
              Item = (iStarDoorInfo)await GlobalContext.Client.AddDoorAsync(Folder, (DoorInfo)Item);
              // Links are made both ways between controller and door, then the reader is assigned
              // to the door as its InReader.
              await GlobalContext.Client.AssignConnectedObjectAsync(Controller, Item, "Door", true);
              await GlobalContext.Client.AssignConnectedObjectAsync(Item, Controller, "Controller", true);
              await GlobalContext.Client.AssignConnectedObjectAsync(Item, Reader, "InReader", true);
            }
          }
          else {
            // An existing door is sent only when it has been edited.
            if (IsDirty) {
              await GlobalContext.Client.UpdateDoorAsync((DoorInfo)Item);
            }
          }
          IsDirty = false;
          // Tells listeners that the door in this folder changed, passing its key and name so
          // other views can reload.
          DevExpress.Mvvm.Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(DoorInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
        }
      }
      catch (Exception ex) {
        // An exception from adding, linking or updating lands here before IsDirty is cleared, so
        // IsDirty keeps its earlier value.
        GlobalContext.DisplayError(nameof(DoorViewModel), nameof(Saving), ex);
      }
    }
    [Display(AutoGenerateField = false)]
    public bool IsSubmitting { get => isSubmitting;
      set {
        isSubmitting = value;
        // CommonName is announced too, so its binding reads GetErrors again as the error state
        // changes.
        RaisePropertyChanged(() => IsSubmitting);
        RaisePropertyChanged(() => CommonName);
      }
    }

    private bool isSubmitting;
    public IEnumerable GetErrors(string propertyName) {
      // A null name asks for errors on the whole object; CommonName is the only property
      // validated.
      if ((propertyName == null) || (propertyName == nameof(CommonName))) {
        if (IsSubmitting && string.IsNullOrEmpty(CommonName)) {
          // Periods are stripped from the prompt resource, then the For, the and Door resources
          // are appended with spaces.
          return new List<string>() { Properties.Resources.Please_enter_a_display_name.Replace(".", "") + " " + Properties.Resources.For + " " + Properties.Resources.the + " " + Properties.Resources.Door };
        }
      }
      return null;
    }
    [Display(AutoGenerateField = false)]
    public bool HasErrors { get => GetErrors(null) != null; }
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    private void RaiseErrorsChanged(string propertyName) {
      ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
  }
}
