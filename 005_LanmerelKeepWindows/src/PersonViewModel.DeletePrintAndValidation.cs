/*
 * Handles deleting, saving, tagging, visitor restriction, elevator card-holder flags, badge
 * printing and submit-time validation for the person document view model, and reacts to
 * RefreshRequired messages. Delete puts the server calls into an action that it hands to the base
 * delete. CanSave and CanSaveClose combine the dirty state of this model, its address and user
 * sub-models and its change trackers. Setting IsSubmitting pushes the flag down to child view
 * models, and GetErrors only reports its three field checks while that flag is set.
 * OnRefreshRequired uses the folder key and type of each message to choose which collections to
 * reload, and the restriction toggle sends a MetadataItem refresh of the kind that handler
 * answers.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
	public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
	{
		/// <summary>
		/// The caller's action is ignored and replaced with one that deletes the person, then the
		/// linked user if one was saved, sends refresh messages and closes the document. When the
		/// linked user is the signed-in user, nothing is deleted and an error box is shown.
		/// </summary>
		public override void Delete(System.Action action)
		{
			if(UserViewModel.Key != GlobalContext.CurrentUser.Key)
			{
				action = async () => {
					try
					{
						await GlobalContext.Client.DeletePersonAsync(Item);
                        // A pending PreviousUser is deleted in place of the current user item. A
                        // null Key means the user was never stored, so there is nothing to delete
                        // on the server and no user refresh is sent.
                        var user = UserViewModel.PreviousUser ?? UserViewModel.Item;
                        if (user.Key != null)
                        {
                            await GlobalContext.Client.DeleteUserAsync(user);
                            Messenger.Default.Send(new RefreshRequired
                            {
                                FolderKey = Folder.Key,
                                ForType = typeof(UserInfo),
                                ItemKey = user.Key,
                            });
                        }
                        // Only the person refresh carries Action "Delete", so listeners can tell a
                        // removal apart from an ordinary change.
                        Messenger.Default.Send(new RefreshRequired
						{
							FolderKey = Folder.Key,
							ForType = typeof(PersonInfo),
							ItemKey = Item.Key,
                            Action = "Delete",
						});
						Close();
					}
					catch (Exception ex)
					{
						// The text shown is whatever HandleException returns for this class and
						// method, and the document stays open.
						DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					}
				};
				// The wrapped action goes to base.Delete, which decides when it runs.
				base.Delete(action);
			}
			else
			{
				DXMessageBox.Show(Resources.Unable_to_delete_the_current_user, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		public override bool CanSave()
		{
			// Because && binds tighter than ||, this reads as: (everything is clean) or saving or
			// deleting. A missing AddressViewModel or UserViewModel counts as clean, and a pending
			// PreviousUser alone is enough to allow saving.
			if(!this.IsDirty && !this.IsTagsDirty && !(this.AddressViewModel?.ChangeTrackers.Any() ?? false) && !(this.UserViewModel?.IsDirty ?? false) && !(this.UserViewModel?.ChangeTrackers.Any() ?? false) && this.UserViewModel?.PreviousUser == null && !IsCustomFormDirty && !this.ChangeTrackers.Any()
				|| IsSaving
				|| IsDeleting)
				return false;
			// A null Key marks a person not yet created, so the create permission applies instead
			// of the update permission.
			if(Key != null) // Update
				return GlobalContext.HasUpdatePermission("Person");
			return GlobalContext.HasCreatePermission("Person");
		}

		public override bool CanSaveClose()
		{
			// This is the same test as CanSave, so a change to one must be made to both or the two
			// buttons will disagree.
			if(!this.IsDirty && !this.IsTagsDirty && !(this.AddressViewModel?.ChangeTrackers.Any() ?? false) && !(this.UserViewModel?.IsDirty ?? false) && !(this.UserViewModel?.ChangeTrackers.Any() ?? false) && this.UserViewModel?.PreviousUser == null && !IsCustomFormDirty && !this.ChangeTrackers.Any()
				|| IsSaving
				|| IsDeleting)
				return false;
			if(Key != null) // Update
				return GlobalContext.HasUpdatePermission("Person");
			return GlobalContext.HasCreatePermission("Person");
		}

		public override async Task UpdateTags()
		{
			// Tags are copied to the user only when that user already exists on the server and the
			// person's tags changed. The user is marked dirty so that its own save sends them.
			if (UserViewModel.Item.Key != null && IsTagsDirty)
			{
				UserViewModel.Tags = this.Tags;
				UserViewModel.IsTagsDirty = true;
				UserViewModel.IsDirty = true;
			}
			await base.UpdateTags();
		}

		/// <summary>
		/// Toggles restriction. A restricted person is cleared after an OK confirmation, and an
		/// unrestricted one is restricted with the values from RestrictVisitorViewModel. Both paths
		/// store the data under the same metadata key on Item.
		/// </summary>
		public virtual async Task RestrictedVisitor()
        {
            if (IsRestricted)
            {
                if(DXMessageBox.Show(Resources.Restricted_Access_Confirm, Resources.Remove_Restricted_Access, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    try
                    {
                        await GlobalContext.Client.RemoveMetadataAsync(Item, "lanmerel.visitormanagement.restrictedvisitor");
                        IsRestricted = false;
                        Reason = null;
                        Authority = null;
                        Contact = null;
                        RestrictedBy = null;
                        RestrictedOn = null;

                        // Restricted, ChangeRestricted and RestrictedTextColor are raised as well
                        // as the stored fields so that computed bindings refresh too.
                        base.RaisePropertiesChanged(nameof(RestrictedOn), nameof(IsRestricted), nameof(Contact), nameof(Reason), nameof(RestrictedBy), nameof(Authority), nameof(Restricted), nameof(ChangeRestricted), nameof(RestrictedTextColor));
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(MetadataItem),
                        });
                    }
                    catch(Exception e)
                    {
                        GlobalContext.HandleException(e, nameof(RestrictedAccessListViewModel), nameof(RestrictedVisitor));
                    }
                }
            }
            else
            {
                var restrictVisitor = RestrictVisitorViewModel.ShowDialog();
                if (restrictVisitor.Result == PromptButtons.Ok)
                {
                    // The restriction time is sent as a UTC string but kept locally as local time
                    // (see RestrictedOn below), so the two strings differ by the machine's offset.
                    await GlobalContext.Client.SetMetadataAsync(Item, "lanmerel.visitormanagement.restrictedvisitor", new { restrictedReason = restrictVisitor.Data.Reason, restrictedOn = restrictVisitor.Data.RestrictedAsOf.ToUniversalTime().ToString(), restrictedBy = restrictVisitor.Data.RestrictedBy, restrictedAuthority = restrictVisitor.Data.RestrictionAuthority, restrictedAuthorityContact = restrictVisitor.Data.RestrictionAuthorityContact });
                    IsRestricted = true;
                    Reason = restrictVisitor.Data.Reason;
                    Authority = restrictVisitor.Data.RestrictionAuthority;
                    Contact = restrictVisitor.Data.RestrictionAuthorityContact;
                    RestrictedBy = restrictVisitor.Data.RestrictedBy;
                    RestrictedOn = restrictVisitor.Data.RestrictedAsOf.ToLocalTime().ToString();

                    base.RaisePropertiesChanged(nameof(RestrictedOn), nameof(IsRestricted), nameof(Contact), nameof(Reason), nameof(RestrictedBy), nameof(Authority), nameof(Restricted), nameof(ChangeRestricted), nameof(RestrictedTextColor));
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(MetadataItem),
                    });
                }
            }
        }

        /// <summary>
        /// Folds the selected flag values into one CardHolderFlags value by adding them. For
        /// example, if the selected values are 1 and 4 the result is 5. The sum equals the combined
        /// bit mask only when each selected value is a distinct single bit. Subtypes other than the
        /// two handled here leave Item unchanged.
        /// </summary>
        public void SetFlags(ElevatorSettingViewModel e)
        {
            int sumOfFlags = 0;
            if(e is OtisSettingViewModel)
            {
                sumOfFlags = ((OtisSettingViewModel)e).Flags.Sum(x => (int)x);
                ((OtisElevatorUserSettingsInfo)e.Item).CardHolderFlags = (OtisCardHolderFlags)sumOfFlags;
            }
            else if(e is ThyssenKruppSettingViewModel)
            {
                sumOfFlags = ((ThyssenKruppSettingViewModel)e).Flags.Sum(x => (int)x);
                ((ThyssenKruppElevatorUserSettingsInfo)e.Item).CardHolderFlags = (ThyssenKruppCardHolderFlags)sumOfFlags;
            }
        }

        /// <summary>
        /// Expands CardHolderFlags into a list with one entry per set bit among the low eight, in
        /// ascending bit order, and ignores higher bits. For example, 5 (1|4) gives Standard and
        /// VIP. IsDirty is cleared on this view model, which CanSave reads.
        /// </summary>
        public List<Object> ReadFlags(OtisElevatorUserSettingsInfo e)
        {
            List<object> flags = new List<object>();
            if (Convert.ToBoolean(1 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.Standard);
            if (Convert.ToBoolean(2 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.Disability);
            if (Convert.ToBoolean(4 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.VIP);
            if (Convert.ToBoolean(8 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.Vertigo);
            if (Convert.ToBoolean(16 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.SplitGroupOp);
            if (Convert.ToBoolean(32 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.Vertigo2);
            if (Convert.ToBoolean(64 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.CartSvc);
            if (Convert.ToBoolean(128 & (int)e.CardHolderFlags))
                flags.Add(OtisCardHolderFlags.CIMOverride);
            IsDirty = false;
            return flags;
        }

        /// <summary>
        /// Same decoding for ThyssenKrupp. For example, 34 (2|32) gives VIP and Express. It also
        /// clears IsDirty.
        /// </summary>
        public List<Object> ReadFlags(ThyssenKruppElevatorUserSettingsInfo e)
        {
            List<object> flags = new List<object>();
            if (Convert.ToBoolean(1 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.ADA);
            if (Convert.ToBoolean(2 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.VIP);
            if (Convert.ToBoolean(4 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.ServiceOperation);
            if (Convert.ToBoolean(8 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.CodeBlueOperation);
            if (Convert.ToBoolean(16 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.Capture);
            if (Convert.ToBoolean(32 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.Express);
            if (Convert.ToBoolean(64 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.Service2Operation);
            if (Convert.ToBoolean(128 & (int)e.CardHolderFlags))
                flags.Add(ThyssenKruppCardHolderFlags.Service3Operation);
            IsDirty = false;
            return flags;
        }

        /// <summary>
        /// With no badge type fields, or if the dialog is cancelled, nothing happens. Any exception
        /// while printing is shown with its message instead of being passed on.
        /// </summary>
        public void Print()
        {
            try
            {
                if (BadgeTypeFields.Any())
                {
                    PrintDialog dlg = new PrintDialog();
                    if (dlg.ShowDialog() == true)
                    {
                        GlobalContext.Print(dlg, AssignedPrintBadgeType.Item, BadgeTypeFields, this, Expressions);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, Resources.Unable_to_Print, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The setter raises change notices for the fields that GetErrors checks, so their bindings
        /// re-read them. It then copies the flag to the user model and to every child view model
        /// type listed, in this model's and AddressViewModel's change trackers, so the whole form
        /// validates together. Both sub-models are dereferenced without null checks.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => this.GivenName);
                RaisePropertyChanged(() => this.Surname);
                RaisePropertyChanged(() => this.Moniker);
                RaisePropertyChanged(() => this.SecurePinValue);
                RaisePropertyChanged(() => this.IsSubmitting);

                this.UserViewModel.IsSubmitting = value;
                foreach(var x in this.ChangeTrackers.Select(x => x.KeepObject).OfType<CardAssignmentViewModel>())
                {
                    x.IsSubmitting = value;
                }

                foreach(var x in this.ChangeTrackers.Select(x => x.KeepObject).OfType<ElevatorSettingViewModel>())
                {
                    x.IsSubmitting = value;
                }

                foreach(var x in this.AddressViewModel.ChangeTrackers.Select(x => x.KeepObject).OfType<PhoneViewModel>())
                {
                    x.IsSubmitting = value;
                }
                
                foreach(var x in this.AddressViewModel.ChangeTrackers.Select(x => x.KeepObject).OfType<EmailAddressViewModel>())
                {
                    x.IsSubmitting = value;
                }

                foreach(var x in this.AddressViewModel.ChangeTrackers.Select(x => x.KeepObject).OfType<MailingAddressViewModel>())
                {
                    x.IsSubmitting = value;
                }

                foreach(var x in this.ChangeTrackers.Select(x => x.KeepObject).OfType<UserItemViewModel>())
                {
                    x.IsSubmitting = value;
                }

                foreach(var x in this.ChangeTrackers.Select(x => x.KeepObject).OfType<EngageAccessItemViewModel>())
                {
                    x.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// Returns only the first failing check, in the order first name, last name, PIN, or null
        /// when there is none. Nothing is reported unless IsSubmitting is set. An empty PIN is
        /// allowed. A non-empty PIN needs more than three characters and must parse as an int:
        /// "0123" passes, while "123", "12a4" and "99999999999" (overflow) fail.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if((propertyName == null || propertyName == nameof(GivenName)) && IsSubmitting && string.IsNullOrEmpty(GivenName))
                return new string[] { Resources.Please_enter_a_first_name };
            if((propertyName == null || propertyName == nameof(Surname)) && IsSubmitting && string.IsNullOrEmpty(Surname))
                return new string[] { Resources.Please_enter_a_last_name };
            if(propertyName == null || propertyName == nameof(SecurePinValue))
            {
                if (IsSubmitting && !string.IsNullOrEmpty(SecurePinValue))
                {
                    if (!(SecurePinValue.Length > 3 && int.TryParse(SecurePinValue, out _)))
                        return new string[] { Resources.SecurePin_Is_Invalid };
                }
            }

            return null;
        }

        /// <summary>
        /// Computed on each read from GetErrors(null), which runs all three checks. It is therefore
        /// always false while IsSubmitting is off.
        /// </summary>
        [Display(AutoGenerateField = false)]
		public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Reloads are limited to messages for this document's folder. Within that folder, each
        /// matching type triggers its own reload, and several can fire for one message.
        /// </summary>
        private async void OnRefreshRequired(RefreshRequired x)
        {

            if (x.FolderKey == Folder.Key)
            {
                if (x.ForType == typeof(PersonInfo) && x.Action == "Cards")
                {
                    await SetCardAssignments();
                }
                if (x.ForType == typeof(AreaAssignmentInfo))
                {
                    await LoadAreaAssignments();
                }
                if (x.ForType == typeof(BadgeTypeInfo))
                {
                    await LoadBadgeTypes();

                    // After badge types are reloaded, the assigned one is picked again from the
                    // fresh list and its fields are reloaded. SingleOrDefault throws if two badge
                    // types share the key.
                    if (x.ItemKey == AssignedBadgeTypeKey)
                    {
                        AssignedBadgeType = BadgeTypes.SingleOrDefault(y => y.Key == x.ItemKey);
                        await LoadBadgeTypeFields(AssignedBadgeType);
                    }

                }
                if (x.ForType == typeof(BoschPanelInfo))
                {
                    await LoadPanels();
                }
                if (x.ForType == typeof(InstanceSettingsInfo))
                {
                    await LoadInstanceSettings();
                }
                if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm") 
                {
                    await LoadCustomForms();
                }
                if (x.ForType == typeof(EngageReaderInfo))
                {
                    await LoadEngageReaders();
                }
                if (x.ForType == typeof(ScheduledAccessLevelInfo))
                {
                    await LoadAssignedAccessLevels();
                    await LoadAssignedScheduledAccessLevels();
                }
                if (x.ForType == typeof(MetadataItem))
                {
                    // The person is fetched again only to copy its Metadata, then
                    // LoadVisitorManagment rebuilds the restriction fields from it. If the fetch
                    // returns no PersonInfo, the old metadata is kept.
                    var items = await GlobalContext.Client.GetByIdsAsync(new string[] { Item.Key });
                    var item = items.OfType<PersonInfo>().FirstOrDefault();
                    if (item != null)
                        Item.Metadata = item.Metadata;
                    LoadVisitorManagment();
                }
            }
            // License notices apply regardless of folder, so every open person document re-reads
            // its feature flags.
            if (x.Action == "LoadLicenses")
            {
                    RaisePropertyChanged(() => HasVisitorManagement);
                    RaisePropertyChanged(() => HasBadgePrinting);
                    RaisePropertyChanged(() => HasHIDMobileCredentials);
                    RaisePropertyChanged(() => HasIntrusionPanels);
            }
            // Any message that carries both ItemKey and CommonName renames matching access levels,
            // panels and area assignments in place, whatever its folder or type.
            if (x.ItemKey != null && x.CommonName != null)
            {
                foreach (var item in AccessLevels.Where(y => y.Key == x.ItemKey))
                {
                    item.Item.CommonName = x.CommonName;
                }
                foreach (var item in Panels.Where(y => y.Key == x.ItemKey))
                {
                    item.CommonName = x.CommonName;
                }
                foreach (var item in AssignedAreaAssignments.Where(y => y.Key == x.ItemKey))
                {
                    item.CommonName = x.CommonName;
                }
            }
        }
    }
}
