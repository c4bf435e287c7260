/*
 * Edit-document view model for one kiosk controller, built through either Create overload, which
 * makes a DevExpress POCO proxy and records the folder and type. Initialize loads the item, its
 * certificate request and the controller custom forms in parallel. After that, custom-form edits
 * set IsCustomFormDirty alongside the base IsDirty flag. Saving validates the display name, adds
 * or updates the controller, writes changed custom-form metadata and broadcasts RefreshRequired;
 * Delete removes the certificate request before the controller. Failures are reported in message
 * boxes or through GlobalContext and are not rethrown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class KioskControllerViewModel : DocumentViewModel<KioskControllerInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        public KioskControllerViewModel(KioskControllerInfo item = null) : base(item)
        {
        }

        bool IsMacAddressAvailable { get; set; } = true;

        /// <summary>
        /// Holds a reference to the GlobalContext dictionary itself, so every instance sees the
        /// same object.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;
        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();
        private Type Type { get; set; }

        /// <summary>
        /// Strips "Info" from the runtime type name before spacing it, so a KioskControllerInfo
        /// item starts out as "KioskController".
        /// </summary>
        public string TypeName
            => Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence(true);

        public DateTime? LastUpdatedOn
        {
            get => GetItemProperty<DateTime?>(() => LastUpdatedOn);
            set => SetItemProperty(() => LastUpdatedOn, value);
        }

        /// <summary>
        /// Read-only: the stored value is treated as UTC and converted to local time on each read;
        /// a null value stays null.
        /// </summary>
        public DateTime? LastPing
        {
            get
            {
                var timeUTC = GetItemProperty<DateTime?>(() => LastPing);
                return timeUTC?.ToLocalTime();
            }
        }

        public string Version
        {
            get => GetItemProperty<string>(() => Version);
            set => SetItemProperty(() => Version, value);
        }

        public string ControlerGlyphPath => "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png";

        public virtual bool ShowNonce { get; set; }
        public virtual string Nonce
        {
            get => GetProperty(() => Nonce);
            set => SetProperty(() => Nonce, value);
        }

        public GenericInfo Certificate { get; set; }

        public virtual bool HasCustomForm { get; set; }

        public virtual bool IsCustomFormDirty { get; set; }

        /// <summary>
        /// Changes to the custom-form, nonce-visibility and custom-form dirty properties are kept
        /// from the base handler, while every other property goes through it. A CommonName change
        /// also renames the document, falling back to the new-controller caption when the name is
        /// blank or whitespace.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CustomFormItems) && e.PropertyName != nameof(HasCustomForm) &&
                e.PropertyName != nameof(IsCustomFormDirty) && e.PropertyName != nameof(ShowNonce))
                base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Controller;
        }

        /// <summary>
        /// Creates controllerType with its parameterless constructor and casts it, so a type that
        /// is not a KioskControllerInfo throws InvalidCastException. ViewModelSource.Create returns
        /// the POCO proxy that makes the virtual properties raise change notifications. The
        /// returned task is already complete.
        /// </summary>
        public static Task<KioskControllerViewModel> Create(FolderInfo folder, Type controllerType)
        {
            var viewModel = ViewModelSource.Create(() => new KioskControllerViewModel((KioskControllerInfo)Activator.CreateInstance(controllerType)));
            viewModel.Initialize(folder, controllerType);

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Wraps an existing controller, and the stored type is that instance's own runtime type.
        /// </summary>
        public static Task<KioskControllerViewModel> Create(FolderInfo folder, KioskControllerInfo controller)
        {
            var viewModel = ViewModelSource.Create(() => new KioskControllerViewModel(controller));
            viewModel.Initialize(folder, controller.GetType());

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Unlike OnPropertyChanged, this falls back only on a null CommonName; an empty string
        /// becomes the caption as it is.
        /// </summary>
        private void Initialize(FolderInfo folder, Type type)
        {
            Caption = CommonName ?? Properties.Resources.New_Controller;
            CaptionImage = new BitmapImage(new Uri(ControlerGlyphPath));
            Folder = folder;
            Type = type;
        }

        protected override async Task Initialize()
        {
            try
            {
                // The three loads run concurrently. LoadCertificate and LoadCustomForms catch
                // their own exceptions, so the catch below mainly sees failures from LoadItem or
                // SetCustomFormData.
                await Task.WhenAll(LoadItem(), LoadCertificate(), LoadCustomForms());

                // Runs after WhenAll because LoadCustomForms replaces CustomFormItems during the
                // load.
                GlobalContext.SetCustomFormData(Item, CustomFormItems);

                // Cleared after loading so that values filled in by the load do not count as user
                // edits.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                // A failed load ends the document: the error is shown and the document is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KioskControllerViewModel), nameof(Initialize)),
                   Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadCertificate()
        {
            try
            {
                // Get the certificate request with the same download target as this controller.
                if (!string.IsNullOrEmpty(Key))
                {
                    // Without a Key (an unsaved controller), nothing is fetched and ShowNonce
                    // keeps its value. Otherwise the request used is the first certrequest generic
                    // in the folder that has a RequestFor link whose key equals this controller's
                    // Key.
                    var result = await GlobalContext.Client.GetGenericsAsync(Folder, "com.lanmerel.certrequest");

                    Certificate = result?.Where(x => x.ObjectLinks.Where(y => y.Relation == "RequestFor")
                        .Any(z => z.LinkedObjectKey == Key)).FirstOrDefault();

                    // The nonce is the first moniker's nickname, and ShowNonce is true only when
                    // one exists. When no request matches, Nonce keeps any earlier value but is
                    // hidden.
                    if (Certificate != null)
                    {
                        Nonce = Certificate?.Monikers?.FirstOrDefault()?.Nickname; 
                        ShowNonce = Nonce!= null;
                    }
                    else
                        ShowNonce = false;
                }
            }
            catch (Exception exGen)
            {
                // The handler's result is discarded, so a failed lookup shows nothing to the user.
                GlobalContext.HandleException(exGen, nameof(KioskControllerViewModel), nameof(LoadCertificate));
            }
        }
        async Task LoadCustomForms()
        {
            try
            {
                // Without read permission on Generic, CustomFormItems stays as it was and
                // HasCustomForm is left unchanged.
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    // Keeps only forms whose editor is the controller editor. A null result from
                    // GetGenericsAsync makes Select throw, which the catch below handles.
                    var customFormList = new List<CustomFormItemViewModel>((await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm"))
                        .Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Controller));
                    if (CustomFormItems != null)
                    {
                        foreach (CustomFormItemViewModel customFormItem in customFormList)
                        {
                            // Existing data is carried over by ApplicationName so a reload keeps
                            // entered values, and a new form gets an empty ExpandoObject.
                            // SingleOrDefault throws if two current items share an
                            // ApplicationName.
                            customFormItem.CustomData = CustomFormItems
                                .SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new System.Dynamic.ExpandoObject();
                        }
                    }
                    CustomFormItems = customFormList;
                    HasCustomForm = CustomFormItems.Any();

                    // Create the custom form change tracker
                    foreach (CustomFormItemViewModel customFormItem in CustomFormItems)
                    {
                        ((INotifyPropertyChanged)customFormItem.CustomData).PropertyChanged += (sender, e) =>
                        {
                            // Changes made before IsInitialized are ignored, so values filled in
                            // during loading do not mark the form dirty.
                            if (IsInitialized)
                                IsCustomFormDirty = true;
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(KioskControllerViewModel), nameof(LoadCustomForms));
            }
        }
        /// <summary>
        /// A save needs a pending change, no save or delete in progress, and create permission for
        /// a controller without a Key or update permission for one with a Key. Example:
        /// IsCustomFormDirty is true and Key is set, but the user has no update permission, so the
        /// result is false.
        /// </summary>
        public override bool CanSave()
        {
            // Permission and saving-state checks apply to every change, custom-form or not.
            return (IsDirty || ChangeTrackers.Any() || IsCustomFormDirty) && (!IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("Controller")) ||
                (Key != null && GlobalContext.HasUpdatePermission("Controller"))));
        }

        public override bool CanSaveClose()
        {
            return CanSave();
        }

        public override async Task Saving()
        {
            try
            {
                // Turns on the CommonName check in GetErrors, so an empty name makes HasErrors
                // true and the whole save is skipped.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // An empty Href means the controller is not yet on the server. The
                        // returned item replaces Item and carries a Key, so the certificate
                        // request can then be looked up.
                        if (string.IsNullOrEmpty(Href))
                        {
                            // Create new controller
                            var newItem = await GlobalContext.Client.AddControllerAsync(Folder, Item);
                            Item = (KioskControllerInfo)newItem;

                            await LoadCertificate();
                            RaisePropertyChanged(() => ShowNonce);
                        }
                        else
                        {
                            // Update the item's info properties
                            await GlobalContext.Client.UpdateControllerAsync(Item);
                        }
                    }
                    // Metadata is written only for a controller with a Key, which a new controller
                    // has by now if the add above succeeded.
                    if (IsCustomFormDirty && Item != null && Item.Key != null)
                    {
                        if (CustomFormItems != null)
                        {
                            // Reloads the item so the comparison below uses the server's current
                            // metadata.
                            await LoadItem();

                            foreach (CustomFormItemViewModel customFormItem in CustomFormItems)
                            {
                                if (customFormItem.CustomData != null && customFormItem.CustomData.Count() > 0)
                                {
                                    // Empty form data is skipped. Otherwise metadata is sent
                                    // unless an entry already has the same application name and a
                                    // Values string equal to CustomData.ToString().
                                    if (Item.Metadata == null || (Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() &&
                                        x.Values == customFormItem.CustomData.ToString())))
                                        await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName,
                                            customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                }
                            }

                            // Stays set when CustomFormItems is null, so CanSave keeps offering a
                            // save.
                            IsCustomFormDirty = false;
                        }
                    }

                    // The refresh is sent under ControllerInfo, not the concrete type, and change
                    // state is reset only when the item has a Key.
                    if (Item.Key != null)
                    {
                        // Set and raise the refresh event
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(ControllerInfo),
                            ItemKey = Item.Key,
                            CommonName = Item.CommonName
                        });

                        ChangeTrackers.Clear();
                        IsDirty = false;
                    }
                }
            }
            catch (FailedOutcomeException exception)
            {
                // Client outcome failures go to DisplayError, and anything else is shown in a
                // message box. Neither is rethrown, so the caller sees the save complete.
                GlobalContext.DisplayError(nameof(KioskControllerViewModel), "Save", exception);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KioskControllerViewModel), nameof(Saving)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The action passed in is replaced by this lambda before base.Delete receives it. The
            // lambda is async void, so its errors must be caught inside it.
            action = async () =>
            {
                // The certificate request is deleted first. If that throws, the controller is not
                // deleted and the document stays open with an error box.
                try
                {
                    // Delete the auth cert for this controller
                    if (Certificate != null)
                        await GlobalContext.Client.DeleteGenericAsync(Certificate);

                    // Delete the controller
                    await GlobalContext.Client.DeleteControllerAsync(Item);

                    // Set and raise the refresh event
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = Item.Key,
                        Action = "Delete"
                    });

                    // Close the window
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(KioskControllerViewModel), nameof(Delete)),
                        Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        /// <summary>
        /// Also raises CommonName so bound editors query GetErrors again and show or clear the
        /// display-name error.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        #region INotifyDataErrorInfo

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for object-level errors, which include the CommonName check.
            // Example: with IsSubmitting true and CommonName "", one message is returned; in any
            // other case the result is null.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new string[] { Properties.Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        /// <summary>
        /// Recomputed from the same check on each read, so no error state is stored.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
