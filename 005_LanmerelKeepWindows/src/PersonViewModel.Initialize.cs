/*
 * Builds and loads the person editor's view model, and filters the change notifications it passes
 * on. Create makes the DevExpress POCO proxy and sets caption, folder and view mode. Initialize
 * runs the independent loaders at once, then does the steps that need their results: the PIN
 * state, the badge type link, badge fields, notes and custom form data. After that it hooks the
 * collection handlers, builds the address and user child view models and resets IsDirty. Most
 * loaders rethrow while IsInitialized is false, so that Initialize's catch reports the error and
 * closes the document. Once initialized, they report the error instead.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Lanmerel.Keep.Windows.Properties;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using DevExpress.Xpf.Core;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;

	public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
	{
		/// <summary>
		/// A CommonName change also raises Caption. Any property in the list below is not forwarded
		/// to the base handler, so changes to view state, loaded lookups and derived flags stop
		/// here.
		/// </summary>
		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(CommonName))
			{
				RaisePropertiesChanged(nameof(Caption));
			}

			// The array is rebuilt on every notification, and Contains does a linear scan over it.
			if (!new[]
				{
					nameof(ViewPerson),
					nameof(ViewCardAssignments),
					nameof(ViewBadge),
					nameof(ViewUser),
					nameof(IsPhotoDirty),
					nameof(IsSignatureDirty),
					nameof(IsCustomFormDirty),
					nameof(AccessLevels),
					nameof(ScheduledAccessLevels),
					nameof(Panels),
					nameof(AreaAssignments),
					nameof(BadgeTypes),
					nameof(CustomFormItems),
					nameof(AssignedAccessLevels),
					nameof(AssignedScheduledAccessLevels),
					nameof(AssignedAreaAssignments),
					nameof(HasCustomForm),
					nameof(FilteredBadgeTypeFields),
					nameof(DefaultAccessLevels),
					nameof(UseCards),
					nameof(AssignedUseCard),
					nameof(IsBack),
					nameof(UseCountIsEnabled),
					nameof(Expressions),
					nameof(HasVisitorManagement),
					nameof(HasBadgePrinting),
					nameof(HasHIDMobileCredentials),
					nameof(HasIntrusionPanels),
					nameof(Notes),
					nameof(IsPortrait),
					nameof(Width),
					nameof(Height),
					nameof(AssignedBadgeType),
					nameof(BorderThickness),
					nameof(BorderBrush),
					nameof(EngageReaders),
					nameof(HasEngageReaders),
					nameof(BackgroundColor),
					nameof(HasAssignedElevatorUserSettings),
					nameof(HasAssignedElevatorUserSettings),
					nameof(OtisUserSettings),
					nameof(AssignedPrintBadgeTypeKey),
					nameof(MitsubishiUserSettings),
					nameof(HasAssignedThyssenKruppSettings),
					nameof(ThyssenKruppUserSettings),
					nameof(HasAssignedOtisSettings),
					nameof(HasAssignedMitsubishiSettings),
					nameof(KoneUserSettings),
					nameof(HasAssignedKoneSettings),
					nameof(IsRestricted),
					nameof(ChangeRestricted),
					nameof(Restricted),
					nameof(RestrictedTextColor),
                    nameof(Authority),
                    nameof(Reason),
                    nameof(Contact),
                    nameof(RestrictedBy),
                    nameof(RestrictedOn),
                    nameof(IsPrintBadgeTypeSelected),
                    nameof(LanmerelOneActiveInvites),
                    nameof(HasLanmerelOneInvite),
                    nameof(HasLanmerelOneAccess),
                    nameof(PinButtonCaption),
                    nameof(CanAddSecurePin),
                    nameof(CanDeleteSecurePin)
				}.Contains(e.PropertyName))
			{
				base.OnPropertyChanged(sender, e);
			}
		}

		/// <summary>
		/// The sender is either a watched collection or an item inside one that raised
		/// PropertyChanged, which is why sender and e are type-tested separately.
		/// </summary>
		protected override void CollectionChanged(object sender, EventArgs e)
		{
			if (sender is IEnumerable<UserItemViewModel>)
			{
				HasAssignedIntrusionUsers = AssignedIntrusionUsers.Any();
			}

			if (sender is IEnumerable<EngageAccessItemViewModel>)
			{
				HasAssignedAccesses = AssignedAccesses.Any();
			}

			if (sender is IEnumerable<ElevatorSettingViewModel>)
			{
				HasAssignedElevatorUserSettings = AssignedUserSettings.Any();
			}

			// When an intrusion user's PanelKey changes outside a submit, the user is given a free
			// Index on that panel. Setting PanelKey to null below raises this handler again, but
			// then no panel matches the key.
			if (e is PropertyChangedEventArgs && ((PropertyChangedEventArgs)e).PropertyName == nameof(UserItemViewModel.PanelKey) && !IsSubmitting)
			{
				var assignedPanel = Panels.SingleOrDefault(x => x.Key == ((UserItemViewModel)sender).PanelKey);
				if (assignedPanel != null)
				{
					// If the panel defines a user range, free indexes are taken from that list.
					// Otherwise any positive integer can be used.
					var userList = GetUserRangeList(assignedPanel.Item.UserRange);
					if (userList.Any())
					{
						// Free slots are the range minus the indexes already used on the same
						// panel. For example, a range of 1 to 5 with 1, 2 and 4 in use leaves 3
						// and 5, and First picks 3.
						var help = userList.Except(IntrusionUsers.Where(y => y.PanelKey == assignedPanel.Key).Select(x => x.Index));

						// When every slot in the range is taken, the user is told and the panel
						// choice is undone.
						if (!help.Any())
						{
							DXMessageBox.Show(Resources.Maximum_users_have_been_reached_for + " " + assignedPanel.CommonName + ". " + Resources.Please_increase_user_range, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand , MessageBoxResult.OK);
							((UserItemViewModel)sender).PanelKey = null;
						}
						else
						{
							((UserItemViewModel)sender).Index = help.First();
						}
					}
					else
					{
						((UserItemViewModel)sender).Index = Enumerable.Range(1, int.MaxValue).Except(IntrusionUsers.Where(y => y.PanelKey == assignedPanel.Key).Select(x => x.Index)).First();
					}
				}
			}

			var propertyArgs = e as PropertyChangedEventArgs;
			// Plain collection changes (no PropertyChangedEventArgs) always reach the base. Item
			// changes to CommonName, ShowPassword or IsReadOnly are kept from it.
			if (propertyArgs == null || (propertyArgs.PropertyName != nameof(CommonName) && propertyArgs.PropertyName != "ShowPassword" && propertyArgs.PropertyName != "IsReadOnly"))
			{
				base.CollectionChanged(sender, e);
			}
		}

		/// <summary>
		/// Every collection starts empty, so later code such as LoadDefaultAccessLevels and
		/// LoadBadgeTypeFields can Remove, Add or Clear without null checks.
		/// </summary>
		protected PersonViewModel(PersonInfo person = null) : base(person)
		{
			AssignedAccessLevels = new ObservableCollection<AssociationViewModel>();
			DefaultAccessLevels = new ObservableCollection<AssociationViewModel>();
			AssignedScheduledAccessLevels = new ObservableCollection<AssociationViewModel>();
			AssignedIntrusionUsers = new ObservableCollection<UserItemViewModel>();
			AssignedAreaAssignments = new ObservableCollection<AssociationViewModel>();
			AssignedAccesses = new ObservableCollection<EngageAccessItemViewModel>();
			AssignedUserSettings = new ObservableCollection<ElevatorSettingViewModel>();
			CurrentlyAssignedCards = new ObservableCollection<CardAssignmentViewModel>();
			PreviouslyAssignedCards = new ObservableCollection<CardAssignmentViewModel>();
			BadgeTypeFields = new ObservableCollection<IDragResize>();
			Expressions = new ObservableCollection<ExpressionModel>();
		}

		/// <summary>
		/// The constructor is protected because instances come from ViewModelSource.Create, which
		/// builds the POCO proxy type. No I/O happens here, so the task is already complete. The
		/// viewUser flag picks which of the two views is shown.
		/// </summary>
		public static Task<PersonViewModel> Create(FolderInfo folder, PersonInfo person = null, bool viewUser = false)
		{
			var vm = ViewModelSource.Create(() => new PersonViewModel(person)
			{
				CaptionImage = DXImageHelper.GetImageSource("/Images/People/Employee_16x16.png"),
			});

			// A person without a name, including a new one, gets the "New Person" text as its
			// name.
			vm.CommonName = vm.CommonName ?? Resources.New_Person;
			vm.Folder = folder;
			vm.ViewPerson = !viewUser;
			vm.ViewUser = viewUser;

			return Task.FromResult(vm);
		}

		protected override async Task Initialize()
		{
			try
			{
				// The loaders run concurrently. If any of them throws, the await rethrows and
				// control jumps to the catch below.
				await Task.WhenAll(LoadItem(), LoadCustomForms(), LoadAssignedAccessLevels(), LoadAssignedScheduledAccessLevels(), LoadScheduledAccessLevels(), LoadPanels(), LoadAssignedIntrusionUsers(), LoadIntrusionUsers(), LoadAssignedAreaAssignments(), LoadAreaAssignments(), LoadPhotoId(), LoadSignature(), LoadBadgeTypes(), LoadInstanceSettings(), LoadAssignedAccess(), LoadEngageReaders(), LoadLanmerelOneInvitations());
				// This runs after LoadItem has finished, because it reads Href and SecurePin from
				// the loaded person.
				LoadPersonPin();
				if (HasDestinationDispatch)
				{
					await LoadUserSettings();
				}
				// The badge type comes from the item's "BadgeType" object link. SingleOrDefault
				// throws if there are two such links, and that case ends in the catch below. The
				// print badge type starts out the same.
				AssignedBadgeTypeKey = ((BaseInfo)Item)?.ObjectLinks?.SingleOrDefault(x => x.Relation == "BadgeType")?.LinkedObjectKey;
				AssignedPrintBadgeTypeKey = AssignedBadgeTypeKey;
				// This waits for the parallel loads so that the photo and signature images are
				// ready for the badge field builder.
				await LoadBadgeTypeFields(AssignedBadgeType);
				LoadVisitorManagment();
				// A person with no key yet is being created rather than edited.
				IsCreate = Key == null;
				// Missing notes become an empty collection, so bindings never see null.
				Notes = ((BaseInfo)Item).Notes != null ? new ObservableCollection<NoteViewModel>(((BaseInfo)Item).Notes.Select(x => new NoteViewModel(x))) : new ObservableCollection<NoteViewModel>();
                GlobalContext.SetCustomFormData(Item, CustomFormItems);
				// The collections are hooked only after they are filled, so the loads above do not
				// trigger CollectionChanged logic such as intrusion index assignment.
				this.AddCollectionChangedEventHandler(AssignedUserSettings);
				this.AddCollectionChangedEventHandler(AssignedAccessLevels);
                this.AddCollectionChangedEventHandler(AssignedScheduledAccessLevels);
                this.AddCollectionChangedEventHandler(AssignedIntrusionUsers);
				this.AddCollectionChangedEventHandler(AssignedAreaAssignments);
				this.AddCollectionChangedEventHandler(AssignedAccesses);
				// Both child view models receive this instance as their parent. Addresses are
				// copied from the item after creation.
				AddressViewModel = await Windows.AddressViewModel.Create(Folder, this);
				UserViewModel = await Windows.UserViewModel.Create(Folder, this);
				AddressViewModel.SetAddressesForPerson(Item);
				await SetCardAssignments();
				// The setters above may have marked the document dirty, so the flag is reset once
				// loading is done. A deleted cabin forces it back to dirty and marks each affected
				// Kone setting for submission.
				IsDirty = false;
				if (CabinDeleted)
				{
					IsDirty = true;
					foreach (KoneSettingViewModel setting in DirtySettings)
					{
						setting.IsSubmitting = true;   
					}
				}
				RefreshAccessLevelAssociationsCommand?.Execute(null);
            }
			catch (Exception ex)
			{
				// HandleException returns the message that is shown. The document is then closed,
				// because a partly loaded person is not kept open.
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				this.Close();
			}
		}

		/// <summary>
		/// For a saved person who already has a PIN, the stored value is never shown. The input is
		/// cleared, the button offers to modify the PIN and deletion is enabled. Anyone else gets
		/// the "Add" caption.
		/// </summary>
		void LoadPersonPin()
		{
			if (!(string.IsNullOrEmpty(Href)) && !(string.IsNullOrWhiteSpace(SecurePin)))
			{
				CurrentSecurePin = string.Empty;
				SecurePinValue = CurrentSecurePin;
				PinButtonCaption = Resources.Modify_Pin;
				CanDeleteSecurePin = true;
				RaisePropertyChanged(() => PinButtonCaption);
				RaisePropertyChanged(() => SecurePinValue);
				RaisePropertyChanged(() => CanDeleteSecurePin);
				return;
			}
			else
			{
				PinButtonCaption = Resources.Add_Secure_Pin;
			}            
		}

		/// <summary>
		/// Fetches the generic "CustomForm" objects and keeps only those for the Person editor.
		/// Data already held by a form of the same ApplicationName is carried over. Errors are
		/// reported but never rethrown.
		/// </summary>
		async Task LoadCustomForms()
		{
			try
			{
				if (GlobalContext.HasReadPermission("Generic"))
				{
					var customFormItems = (await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm")).Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person).ToList();
					if (CustomFormItems != null)
					{
						foreach (var customFormItem in customFormItems)
						{
							// A form with no earlier data gets a new ExpandoObject. Duplicate
							// application names make SingleOrDefault throw, which lands in the
							// catch.
							customFormItem.CustomData = CustomFormItems.SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new ExpandoObject();
						}
					}
					CustomFormItems = customFormItems;
					Console.WriteLine(customFormItems.Select(x => x.CustomData));
					HasCustomForm = CustomFormItems.Any();
					// Edits to any form's data mark the custom form dirty, but only after
					// initialization, so filling the forms during load does not count.
					foreach (var item in CustomFormItems)
					{
						((INotifyPropertyChanged)item.CustomData).PropertyChanged += (sender, e) =>
						{
							if (IsInitialized)
							{
								IsCustomFormDirty = true;
							}
						};
					}
				}
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadCustomForms));
			}
		}

		/// <summary>
		/// Only saved people are fetched, and only with ImagePointer read permission. A 404 means
		/// there is no photo, and the current values are left as they are.
		/// </summary>
		async Task LoadPhotoId()
		{
			try
			{
				if (this.Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
				{
					IdPhoto = await GlobalContext.Client.GetImageByCategoryAsync(this.Item, "ID Photo");
					IdPhotoImage = IdPhoto.Image;
					IsPhotoDirty = false;
				}
			}
			catch (Exception ex)
			{
				if (ex is Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException && ((Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException)ex).HttpStatus == System.Net.HttpStatusCode.NotFound)
				{
					return;
				}
				else if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadPhotoId));
			}
		}

		/// <summary>
		/// Works the same way as LoadPhotoId, but for the "Signature" image category.
		/// </summary>
		async Task LoadSignature()
		{
			try
			{
				if (this.Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
				{
					Signature = await GlobalContext.Client.GetImageByCategoryAsync(this.Item, "Signature");
					SignatureImage = Signature.Image;
					IsSignatureDirty = false;
				}
			}
			catch (Exception ex)
			{
				if (ex is Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException && ((Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException)ex).HttpStatus == System.Net.HttpStatusCode.NotFound)
				{
					return;
				}
				else if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadSignature));
			}
		}

		/// <summary>
		/// Selects the moniker whose namespace matches the folder instance's domain name. Moniker
		/// is set only when the selected entry has a namespace. After initialization, errors are
		/// ignored without being reported.
		/// </summary>
		async Task LoadMonikerData()
		{
			try
			{
				if (Item != null)
				{
					DomainName = (await GlobalContext.GetInstanceForFolder(Folder)).FullyQualifiedDomainName;
					PersonMoniker = Item.Monikers?.FirstOrDefault(x => x.Namespace == DomainName) ?? new MonikerItem();
					if (PersonMoniker.Namespace != null)
					{
						Moniker = PersonMoniker.Nickname;
					}
				}
				IsMonikerDirty = false;
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Folder must be set, but the search itself runs on GlobalContext.CurrentFolder. Results
		/// are sorted by name, and a null or empty result gives an empty list. Without permission,
		/// BadgeTypes is not touched.
		/// </summary>
		async Task LoadBadgeTypes()
		{
			try
			{
				if (Folder != null)
				{
					if (GlobalContext.HasReadPermission("BadgeType"))
					{
						var badgeTypes = (await GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder, "type:BadgeType"))?.OfType<BadgeTypeInfo>()?.OrderBy(x => x.CommonName);
						BadgeTypes = badgeTypes != null && badgeTypes.Count() > 0 ? new ObservableCollection<BaseViewModel<BadgeTypeInfo>>(badgeTypes.Select(x => new BaseViewModel<BadgeTypeInfo>(x))) : new ObservableCollection<BaseViewModel<BadgeTypeInfo>>();
					}

				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadBadgeTypes));
			}
		}

		/// <summary>
		/// The fields are cleared first, so a null badge type leaves none. The size, border and
		/// background notifications fire before the fetch. Without BadgeTypeField permission, the
		/// builder gets an empty array. Only the side chosen by IsBack is put in the filtered list.
		/// </summary>
		public async Task LoadBadgeTypeFields(BaseViewModel<BadgeTypeInfo> badgetype)
		{
			try
			{
				BadgeTypeFields.Clear();
				if (badgetype != null)
				{
					RaisePropertyChanged(() => Width);
					RaisePropertyChanged(() => Height);
					RaisePropertyChanged(() => BorderThickness);
					RaisePropertyChanged(() => BorderBrush);
					RaisePropertyChanged(() => BackgroundColor);

					var badgetypefields = GlobalContext.HasReadPermission("BadgeTypeField") ? await GlobalContext.Client.GetBadgeTypeFieldsAsync(badgetype.Item) : new BadgeTypeFieldInfo[] { };
					BadgeTypeFields = await GlobalContext.GetBadgeTypeFields(badgetypefields, BadgeTypeFields, IdPhotoImage, SignatureImage);
					FilteredBadgeTypeFields = new ObservableCollection<IDragResize>(BadgeTypeFields.Where(x => x.BadgeSide == (IsBack ? BadgeSides.Back : BadgeSides.Front)));
					OnAssignedUseCardChanged();
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadBadgeTypeFields));
			}
		}

		/// <summary>
		/// Replaces the defaults of the previous badge type with those connected to the current
		/// one. For example, if A and B are assigned and the new type's defaults are B and C, only
		/// C is added, because B already matches by Key. With no badge type set, the old defaults
		/// are removed and nothing is added.
		/// </summary>
		async Task LoadDefaultAccessLevels()
		{
			try
			{
				foreach (var item in DefaultAccessLevels)
				{
					AssignedAccessLevels.Remove(item);
				}
				if (AssignedBadgeType != null)
				{
					var connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(AssignedBadgeType.Item, "AccessLevel");
					DefaultAccessLevels = new ObservableCollection<AssociationViewModel>(connectedObjects.OfType<AccessLevelInfo>().Select(x => new AssociationViewModel(x, true)));
					foreach (var item in DefaultAccessLevels.Where(x => !AssignedAccessLevels.Any(y => y.Key == x.Key)))
					{
						AssignedAccessLevels.Add(item);
					}
				}
				RefreshAccessLevelAssociationsCommand?.Execute(null);
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadDefaultAccessLevels));
			}
		}
	}
}
