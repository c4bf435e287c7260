/*
 * Backs the dialog that creates a Zenitel exchange record. ShowDialog builds the view model around
 * a ZenitelNodeInfo item, opens the view modally over the main window and returns once it closes.
 * MacAddress and DisplayName read and write the item, DisplayName through CommonName. Saving turns
 * on IsSubmitting so that GetErrors starts reporting blank or malformed values. When no errors
 * remain, Saving sends the item to the server under Folder, broadcasts RefreshRequired and closes
 * the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Keep.Zenitel.Model;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Keep_Windows = Lanmerel.Keep.Windows.Properties.Resources;

namespace Lanmerel.Keep.Windows
{
    public class  CreateZenitelExchangeViewModel : DocumentViewModel<ZenitelNodeInfo>, INotifyDataErrorInfo
    {
        public CreateZenitelExchangeView CreateZenitelExchangeView { get; set; }
        public CreateZenitelExchangeViewModel(ZenitelNodeInfo item) : base(item) { }

        public virtual string MacAddress
        {
            get => GetItemProperty(() => MacAddress);
            set => SetItemProperty(() => MacAddress, value);
        }
        
        /// <summary>
        /// Exposes the item's CommonName under a second name, so changes arrive in
        /// OnPropertyChanged as CommonName.
        /// </summary>
        public virtual string DisplayName
        {
            get => GetItemProperty(() => CommonName);
            set => SetItemProperty(() => CommonName, value);
        }

        /// <summary>
        /// The view's ShowDialog is modal, so the task is already complete and holds the closed
        /// dialog's view model by the time it is returned.
        /// </summary>
        public static Task<CreateZenitelExchangeViewModel> 
            ShowDialog(FolderInfo folder, ZenitelNodeInfo item)
        {
            var vm = ViewModelSource.Create(() => new CreateZenitelExchangeViewModel(item));
            // A null item gives the default "new exchange" caption instead of throwing.
            vm.Caption = item?.CommonName ?? Keep_Windows.New_Zenitel_Exchange;
            vm.Folder = folder;
            vm.CreateZenitelExchangeView = new CreateZenitelExchangeView { Owner = (Window) GlobalContext.MainView };
            vm.CreateZenitelExchangeView.DataContext = vm;
            vm.CreateZenitelExchangeView.ShowDialog();
            return Task.FromResult(vm);
        }
        protected override async Task Initialize()
        {
            await Task.CompletedTask;
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            
            // Keeps the caption in step with the name, and falls back to the default text when the
            // name is blank or whitespace.
            if(e.PropertyName == nameof(CommonName))
            {
                Caption = string.IsNullOrWhiteSpace(CommonName) ? Keep_Windows.New_Zenitel_Exchange : CommonName;
            }
        }

        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Validation stays silent until this flag is set, so the first save attempt is
                // what reveals empty or invalid fields.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    await GlobalContext.Client.AddGenericAsync(Folder, Item);
                    
                    // Other views listening for RefreshRequired reload the folder's generic items
                    // and can locate the new one by its Key and name.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName,
                        Object = "ZenitelExchange",
                        GenericTypeName = $"{nameof(ZenitelNodeInfo)}"
                    });
                    
                    // Clearing IsDirty also makes CanSave return false.
                    IsDirty = false;
                    Close();
                }
            }
            catch(Exception exception)
            {
                // Failures keep the window open and show the handled exception text in an error
                // box.
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(CreateZenitelExchangeViewModel), nameof(Saving)), @Keep_Windows.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void Close()
        {
            CreateZenitelExchangeView.Close();
        }
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            // Raising change notifications for DisplayName and MacAddress makes their bound fields
            // re-read them once submission starts.
            set
            {
                isSubmitting = value;
                this.RaisePropertyChanged(() => IsSubmitting);
                this.RaisePropertyChanged(() => DisplayName);
                this.RaisePropertyChanged(() => MacAddress);
            }
        }

        /// <summary>
        /// A null propertyName asks about all fields. Only the first failing field's message is
        /// returned, DisplayName before MacAddress. The MAC check is case-sensitive and needs six
        /// pairs of uppercase hex digits joined by colons: "00:1A:2B:3C:4D:5E" passes, while
        /// "00:1a:2b:3c:4d:5e" and "001A2B3C4D5E" fail.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(DisplayName))
            {
	            if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
	            {
		            return new[] { Keep_Windows.Please_enter_a_display_name };
	            }
            }
            
            if (propertyName == null || propertyName == nameof(MacAddress))
            {
	            if (IsSubmitting && (string.IsNullOrEmpty(MacAddress) || !Regex.IsMatch(MacAddress, "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$")))
	            {
		            return new[] { Keep_Windows.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
	            }
            }
            
            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private bool isSubmitting;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Saving is offered only after an edit has marked the item dirty.
        /// </summary>
        public override bool CanSave()
        {
            return IsDirty;
        }
    }
}
