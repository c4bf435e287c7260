/*
 * Edits a folder's Origo customer configuration as a document. Create builds the model with
 * caption, icon and folder; Initialize loads the configuration into Item.ConfigurationObject, and
 * the five string properties read and write straight through to that object. Saving sets
 * IsSubmitting, which turns on required-field checks in GetErrors, and sends the configuration
 * only when none of the five is blank. Delete hands the base class an action that removes the
 * configuration on the server and then closes the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class OrigoConfigurationViewModel : DocumentViewModel<LocalOrigoInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Getters are null-tolerant so bindings before loading see null; setters dereference
        /// Item.ConfigurationObject directly and so need a loaded or empty configuration to exist.
        /// </summary>
        public virtual string ClientId
        {
            get
            {
                return Item?.ConfigurationObject?.ClientId;
            }
            set
            {
                Item.ConfigurationObject.ClientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        public virtual string CustomerId
        {
            get
            {
                return Item?.ConfigurationObject?.CustomerId;
            }
            set
            {
                Item.ConfigurationObject.CustomerId = value;
                RaisePropertyChanged(() => CustomerId);
            }
        }

        public virtual string ClientSecret
        {
            get
            {
                return Item?.ConfigurationObject?.ClientSecret;
            }
            set
            {
                Item.ConfigurationObject.ClientSecret = value;
                RaisePropertyChanged(() => ClientSecret);
            }
        }

        public virtual string DefaultPartNumber
        {
            get
            {
                return Item?.ConfigurationObject?.DefaultPartNumber;
            }
            set
            {
                Item.ConfigurationObject.DefaultPartNumber = value;
                RaisePropertyChanged(() => DefaultPartNumber);
            }
        }

        public virtual string GrantType
        {
            get
            {
                return Item?.ConfigurationObject?.GrantType;
            }
            set
            {
                Item.ConfigurationObject.GrantType = value;
                RaisePropertyChanged(() => GrantType);
            }
        }

        public virtual bool ShowPassword { get; set; }

        /// <summary>
        /// Built from GlobalContext.CurrentFolder when the object is constructed, not from the
        /// folder later given to Create.
        /// </summary>
        public override string Key { get; set; } = $"OrigoConfigurationViewModel{GlobalContext.CurrentFolder.Key}";

        public OrigoConfigurationViewModel(LocalOrigoInfo item) : base(item) { }

        /// <summary>
        /// Does all its work synchronously and returns an already completed task.
        /// </summary>
        public static Task<OrigoConfigurationViewModel> Create(FolderInfo folder, LocalOrigoInfo origoItem)
        {
            var model = ViewModelSource.Create(() => new OrigoConfigurationViewModel(origoItem));
            model.Caption = Properties.Resources.Origo_Configurations ?? "";
            model.CaptionImage = DXImageHelper.GetImageSource("/Images/Communication/Phone_16x16.png");
            model.Folder = folder;
            return Task.FromResult<OrigoConfigurationViewModel>(model);
        }

        protected override async Task Initialize()
        {
            await LoadOrgioClientConfigurations();
        }

        public async Task LoadOrgioClientConfigurations()
        {
            try
            {
                var item = Item;
                // Folder is cast with as, so a folder that is not an InstanceInfo is passed on as
                // null.
                var configurations = await GlobalContext.Client.GetOrigoCustomerConfiguration(Folder as InstanceInfo);
                item.ConfigurationObject = configurations;
                // Needed because the properties read through the replaced object and would
                // otherwise keep showing the old values.
                RaisePropertyChanged(() => ClientId);
                RaisePropertyChanged(() => CustomerId);
                RaisePropertyChanged(() => ClientSecret);
                RaisePropertyChanged(() => DefaultPartNumber);
                RaisePropertyChanged(() => GrantType);
            }
            catch (FailedOutcomeException ex)
            {
                // NotFound means no configuration exists yet: an empty one is used and no error is
                // shown.
                if (ex.HttpStatus == System.Net.HttpStatusCode.NotFound)
                {
                    Item.ConfigurationObject = new Keep.Origo.OrigoCustomerConfiguration();
                    return;
                }
                GlobalContext.DisplayError(nameof(OrigoConfigurationViewModel), nameof(LoadOrgioClientConfigurations), ex);
                // Other server failures show the error and still give an empty configuration to
                // edit; any other exception leaves the object unchanged.
                Item.ConfigurationObject = new Keep.Origo.OrigoCustomerConfiguration();
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(OrigoConfigurationViewModel), nameof(LoadOrgioClientConfigurations)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public override async Task Saving()
        {
            try
            {
                // Set before the check so HasErrors sees blank fields; nothing here sets it back,
                // so the checks stay active after the first save attempt.
                IsSubmitting = true;
                if (!this.HasErrors)
                {
                    await GlobalContext.Client.SetOrigoCustomerConfiguration(Folder as InstanceInfo, Item.ConfigurationObject);
                    // Only a successful save clears IsDirty, which keeps Save enabled after a
                    // failure.
                    IsDirty = false;
                }
            }
            catch (System.Exception ex)
            {
                GlobalContext.DisplayError(nameof(OrigoConfigurationViewModel), nameof(Saving), ex);
            }
        }

        public override void Delete(Action action)
        {
            // The lambda replaces the parameter and is handed to base.Delete, which asks first.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteOrigoCustomerConfiguration(Folder as InstanceInfo);
                    // Close runs only after the delete call returns without throwing.
                    Close();
                }
                catch (System.Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(OrigoConfigurationViewModel), nameof(Delete)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                
                }
            };
            base.Delete(action);
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowPassword changes bypass the base handler, unlike changes to the configuration
            // fields.
            if (e.PropertyName != "ShowPassword")
                base.OnPropertyChanged(sender, e);
        }

        public override bool CanSave()
        {
            return IsDirty;
        }

        public override bool CanSaveClose()
        {
            return IsDirty;
        }

        public void ToggleShowPassword()
        {
            ShowPassword = !ShowPassword;
        }
        private bool isSubmitting;
        /// <summary>
        /// Raises change notifications for the five fields so bound editors re-read them and their
        /// errors once the checks switch on or off.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                base.RaisePropertyChanged(() => ClientId);
                base.RaisePropertyChanged(() => CustomerId);
                base.RaisePropertyChanged(() => ClientSecret);
                base.RaisePropertyChanged(() => DefaultPartNumber);
                base.RaisePropertyChanged(() => GrantType);
            }
        }

        /// <summary>
        /// A null name checks the fields in order and returns only the first blank one's message;
        /// for example, with IsSubmitting true and ClientId and GrantType both blank, only the
        /// Client Id message comes back. Null means no error or not submitting.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "ClientId")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(ClientId))
                {
                    return new[] { Properties.Resources.Please_enter_a_Client_Id };
                }
            }
            if (propertyName == null || propertyName == "CustomerId")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(CustomerId))
                {
                    return new[] { Properties.Resources.Please_enter_a_Customer_Id };
                }
            }
            if (propertyName == null || propertyName == "ClientSecret")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(ClientSecret))
                {
                    return new[] { Properties.Resources.Please_enter_a_Client_Secret };
                }
            }
            if (propertyName == null || propertyName == "DefaultPartNumber")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(DefaultPartNumber))
                {
                    return new[] { Properties.Resources.Please_enter_a_Default_Part_Number };
                }
            }
            if (propertyName == null || propertyName == "GrantType")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(GrantType))
                {
                    return new[] { Properties.Resources.Please_enter_a_Grant_Type };
                }
            }

            return null;
        }
        public bool HasErrors
        {
            get
            {
                // True only while submitting with at least one of the five fields blank or
                // whitespace.
                return GetErrors(null) != null;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises ErrorsChanged for one property when anything is subscribed.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
