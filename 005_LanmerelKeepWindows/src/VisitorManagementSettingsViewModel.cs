/*
 * Edits one folder's visitor-management settings record inside a document view. Create builds the
 * view model with its country list, then Initialize calls LoadData, which fetches the record (or a
 * blank one), the badge types, message templates and kiosk logo, and turns the record's object
 * links into the selected badge and templates. Saving writes the scanner names and the record when
 * dirty, then assigns or removes each of four links and the logo image, and broadcasts a refresh
 * message. Validation checks only the card number range start, and only once IsSubmitting is true,
 * which Saving sets.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class VisitorManagementSettingsViewModel : DocumentViewModel<VisitorManagementSettingsInfo>, INotifyDataErrorInfo
	{
		#region Members


		BaseInfo _CountryInfo { get; set; }
		/// <summary>
		/// Selecting a country copies its CommonName into LocalCountry, so a null selection also
		/// sets LocalCountry to null.
		/// </summary>
		public BaseInfo CountryInfo
		{
			get
			{
				return _CountryInfo;
			}
			set
			{
				_CountryInfo = value;
				LocalCountry = _CountryInfo?.CommonName;
				RaisePropertyChanged(() => CountryInfo);
			}
		}

		public string LocalCountry { get => GetItemProperty(() => LocalCountry); set => SetItemProperty(() => LocalCountry, value); }

		public string DefaultIDScanRegion { get => GetItemProperty(() => DefaultIDScanRegion); set => SetItemProperty(() => DefaultIDScanRegion, value); }

		public string VisitByEmailAddress { get => GetItemProperty(() => VisitByEmailAddress); set => SetItemProperty(() => VisitByEmailAddress, value); }

		public string VisitorCardNumberRangeStart { get => GetItemProperty(() => VisitorCardNumberRangeStart); set => SetItemProperty(() => VisitorCardNumberRangeStart, value); }

		MessageTemplateInfo _HostTemplate { get; set; }
		private string _SelectedScanner;

		public BadgeTypeInfo Badge
		{
			get { return GetProperty(() => Badge); }
			set { SetProperty(() => Badge, value); }
		}

		public MessageTemplateInfo Template
		{
			get { return GetProperty(() => Template); }
			set { SetProperty(() => Template, value); }
		}

		public MessageTemplateInfo KioskTemplate
		{
			get { return GetProperty(() => KioskTemplate); }
			set { SetProperty(() => KioskTemplate, value); }
		}

		public MessageTemplateInfo HostTemplate
		{
			get { return GetProperty(() => HostTemplate); }
			set { SetProperty(() => HostTemplate, value); }
		}

		/// <summary>
		/// Logo bytes. When this is null at save time, the loaded ImageInfo record, if any, is
		/// deleted.
		/// </summary>
		public virtual byte[] Image { get; set; }

		/// <summary>
		/// Logo record as loaded, kept so Saving can delete it when Image has been cleared.
		/// </summary>
		public virtual ImageInfo ImageInfo { get; set; }

		public string SelectedScanner
		{
			get => _SelectedScanner; 
			set
			{
				_SelectedScanner = value;
				RaisePropertyChanged(() => SelectedScanner);
			}
		}

		/// <summary>
		/// Adds the folder key to a fixed prefix, so each folder gets its own document key; folder
		/// key "F1" gives "VisitorManagementSettingsViewModelF1".
		/// </summary>
		public override string Key
		{
			get
			{
				return "VisitorManagementSettingsViewModel" + Folder.Key;
			}
		}

		public string NewScannerName { get; set; }

		/// <summary>
		/// These lists stay null until LoadData fills them, apart from Countries, which Create
		/// sets.
		/// </summary>
		public virtual ObservableCollection<BadgeTypeInfo> BadgeTypes { get; set; } = null;

		public virtual ObservableCollection<MessageTemplateInfo> Templates { get; set; } = null;

		public virtual ObservableCollection<MessageTemplateInfo> KioskTemplates { get; set; } = null;

		public virtual ObservableCollection<BaseInfo> Scanners { get; set; } = null;

		public virtual ObservableCollection<BaseInfo> Countries { get; set; } = null;

		public virtual ObservableCollection<string> Regions { get; set; } = null;

		#endregion

		/// <summary>
		/// No item is passed to the base here; LoadData assigns Item later.
		/// </summary>
		public VisitorManagementSettingsViewModel() : base(null)
		{
		}

		public static Task<VisitorManagementSettingsViewModel> Create(InstanceInfo folder)
		{
			// ViewModelSource.Create builds a DevExpress POCO proxy, which makes the virtual
			// properties raise change notifications.
			var viewModel = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new VisitorManagementSettingsViewModel());
			viewModel.Folder = folder;
			viewModel.Caption = Properties.Resources.Visitor_Management_Settings;
			// LoadData matches the stored country against this list, so it is filled before loading.
			viewModel.Countries = new ObservableCollection<BaseInfo>(GlobalContext.Countries.Select(x => new BaseInfo { CommonName = x }));
			return Task.FromResult(viewModel);
		}

		protected async override Task Initialize()
		{
			try
			{
				await LoadData();
				// Clears the dirty flag after LoadData has set the properties, so a freshly opened
				// document starts unmodified.
				IsDirty = false;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex,
					"VisitorManagementSettingsViewModel", "Initialize"),
					Properties.Resources.Error,
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

				// LoadData rethrows errors while the view is not yet initialized, so a failed
				// first load ends here and the document closes.
				Close();
			}
		}

		public async Task LoadData()
		{
			try
			{

				// Takes the first record returned, or a blank one with an empty link array, so the
				// ObjectLinks lookups below never run on a null array.
				var tempVisitor = (await GlobalContext.Client.GetVisitorManagementSettingsInfoAsync(GlobalContext.CurrentFolder)).FirstOrDefault() ?? new VisitorManagementSettingsInfo { ObjectLinks = Array.Empty<ObjectLinkItem>() };

				var BadgeTypeResult = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
				BadgeTypes = new ObservableCollection<BadgeTypeInfo>(BadgeTypeResult.OrderBy(x => x.CommonName));

				var TemplateResult = await GlobalContext.Client.GetMessageTemplatesAsync(Folder);
				Templates = new ObservableCollection<MessageTemplateInfo>(TemplateResult.OrderBy(x => x.CommonName));
				// Kiosk templates are the HTML subset of the already sorted Templates list.
				KioskTemplates = new ObservableCollection<MessageTemplateInfo>(Templates.Where(x => x.IsHtml));

				try
				{
					// Any failure here, including a null ImageInfo when its Image is read, leaves
					// Image null instead of failing the whole load.
					ImageInfo = await GlobalContext.Client.GetImageByCategoryAsync(Folder, "custom.vm.kiosk.logo");
					Image = ImageInfo.Image;
				}
				catch
				{
					Image = null;
				}

				// SingleOrDefault throws if a relation appears more than once, and that exception
				// goes to the outer catch. Each relation is expected at most once.
				var badgeTypeKey = tempVisitor.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultVisitorBadgeType");
				var templateKey = tempVisitor.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultVisitorTerms");
				var hostTemplateKey = tempVisitor.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultHostNotificationMessage");
				var KioskTemplateKey = tempVisitor.ObjectLinks.SingleOrDefault(x => x.Relation == "CustomKioskSummaryPageMessage");

				if (badgeTypeKey != null)
				{
					// The link key is matched against the freshly loaded list; a key that is not
					// found sets the selection to null.
					Badge = BadgeTypes.SingleOrDefault(x => x.Key == badgeTypeKey.LinkedObjectKey);
				}

				if (templateKey != null)
				{
					Template = Templates.SingleOrDefault(x => x.Key == templateKey.LinkedObjectKey);
				}
				if (KioskTemplateKey != null)
				{
					KioskTemplate = KioskTemplates.SingleOrDefault(x => x.Key == KioskTemplateKey.LinkedObjectKey);
				}
				if (hostTemplateKey != null)
				{
					HostTemplate = Templates.SingleOrDefault(x => x.Key == hostTemplateKey.LinkedObjectKey);
				}

				// Scanner names are wrapped in BaseInfo so rows can be edited; a null name array
				// becomes an empty list.
				Scanners = tempVisitor.ScannerNames == null ?
						new ObservableCollection<BaseInfo>() :
						new ObservableCollection<BaseInfo>(tempVisitor.ScannerNames.Select(x => new BaseInfo { CommonName = x }));

				SelectedScanner = Scanners.FirstOrDefault()?.CommonName;

				Item = tempVisitor;

				// A stored country name missing from Countries leaves CountryInfo null, and its
				// setter then sets LocalCountry to null as well.
				CountryInfo = Countries.SingleOrDefault(x => x.CommonName == LocalCountry);
			}
			catch (Exception ex)
			{
				// Before initialization the error goes up to Initialize, which shows a dialog and
				// closes. Later reloads only pass it to HandleException.
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, "VisitorManagementSettingsViewModel", "LoadData");
			}
		}

		public async override Task Saving()
		{
			try
			{
				// Turning this on enables the range-start check in GetErrors, so HasErrors can
				// only report a problem from this point on.
				IsSubmitting = true;
				if (!HasErrors)
				{
					if (IsDirty)
					{
						//Save the Scanners property first
						Scanners.Where(x => !string.IsNullOrEmpty(x.CommonName));
						// Blank rows, such as those added by AddNewScanner and never filled in,
						// are left out of the saved names.
						Item.ScannerNames = Scanners.Select(x => x.CommonName).Where(y => !string.IsNullOrEmpty(y)).ToArray();

						// An empty Href means the record has never been stored, so it is added and
						// Item is replaced by the server's copy, which carries the key used below.
						if (string.IsNullOrEmpty(Href))
						{
							Item = await GlobalContext.Client.AddVisitorManagementSettingsInfoAsync(Folder, Item);
						}
						else
						{
							await GlobalContext.Client.UpdateVisitorManagementSettingsInfoAsync(Item);
						}
					}

					//Save the connections next
					if (Item.Key != null)
					{
						// Each of the four relations follows one pattern: a selection is assigned,
						// replacing any existing link, and a null selection removes the link
						// recorded in Item.ObjectLinks after looking up the original object in the
						// loaded list.
						if (Badge != null)//Add or Modify
						{
							await GlobalContext.Client.AssignConnectedObjectAsync(Item, Badge, "DefaultVisitorBadgeType", true);
						}
						else//Delete
						{
							var badgeTypeKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultVisitorBadgeType");
							if (badgeTypeKey != null)
							{
								var originalBadgeType = BadgeTypes.SingleOrDefault(x => x.Key == badgeTypeKey.LinkedObjectKey);
								await GlobalContext.Client.RemoveConnectedObjectAsync(Item, originalBadgeType, "DefaultVisitorBadgeType");
							}
						}
						if (Template != null)//Add or Modify
						{
							await GlobalContext.Client.AssignConnectedObjectAsync(Item, Template, "DefaultVisitorTerms", true);
						}
						else//Delete
						{
							var TemplateKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultVisitorTerms");
							if (TemplateKey != null)
							{
								var originalTemplate = Templates.SingleOrDefault(x => x.Key == TemplateKey.LinkedObjectKey);
								await GlobalContext.Client.RemoveConnectedObjectAsync(Item, originalTemplate, "DefaultVisitorTerms");
							}
						}
						if (KioskTemplate != null)//Add or Modify
						{
							await GlobalContext.Client.AssignConnectedObjectAsync(Item, KioskTemplate, "CustomKioskSummaryPageMessage", true);
						}
						else//Delete
						{
							var TemplateKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "CustomKioskSummaryPageMessage");
							if (TemplateKey != null)
							{
								var originalTemplate = Templates.SingleOrDefault(x => x.Key == TemplateKey.LinkedObjectKey);
								await GlobalContext.Client.RemoveConnectedObjectAsync(Item, originalTemplate, "CustomKioskSummaryPageMessage");
							}
						}
						if (HostTemplate != null)
						{
							await GlobalContext.Client.AssignConnectedObjectAsync(Item, HostTemplate, "DefaultHostNotificationMessage", true);
						}
						else
						{
							var HostTemplateKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultHostNotificationMessage");
							if (HostTemplateKey != null)
							{
								var originalTemplate = Templates.SingleOrDefault(x => x.Key == HostTemplateKey.LinkedObjectKey);
								await GlobalContext.Client.RemoveConnectedObjectAsync(Item, originalTemplate, "DefaultHostNotificationMessage");
							}
						}
						// A set logo is stored under the kiosk logo category. A logo that was
						// cleared but had been loaded is deleted and forgotten.
						if (Image != null)//Add or Modify
						{
							await GlobalContext.Client.AddImageToObjectAsync(Item, new ImageInfo { CommonName = Properties.Resources.Custom_Image ?? "", Category = "custom.vm.kiosk.logo", Image = Image }, true);
						}
						else if (ImageInfo != null)//Delete
						{
							await GlobalContext.Client.DeleteImageAsync(ImageInfo);
							ImageInfo = null;
						}

					}
					IsDirty = false;

					// Tells other views of this folder that this settings item has changed.
					Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(VisitorManagementSettingsInfo), ItemKey = Item.Key });
				}
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex,
							"VisitorManagementSettingsViewModel", "Saving"),
							Properties.Resources.Error,
							MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

			}
		}

		public void AddNewScanner()
		{
			// Adds a blank row for the user to fill in; rows that stay empty are dropped at save
			// time.
			Scanners.Add(new BaseInfo());
			RaisePropertyChanged(() => Scanners);
		}

		public void DeleteScanner(BaseInfo o)
		{
			Scanners.Remove(o);
			RaisePropertyChanged(() => Scanners);
		}

		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes to the Countries and Regions lists are not passed to the base handler; every
			// other property change is.
			if(e.PropertyName != "Countries" && e.PropertyName != "Regions")
				base.OnPropertyChanged(sender, e);

		}

		#region validation

		bool isSubmitting = false;

		public bool IsSubmitting
		{
			get
			{

				return isSubmitting;
			}
			set
			{
				isSubmitting = value;
				// Raising these two properties makes their bindings query GetErrors again once
				// submission starts.
				RaisePropertyChanged(() => VisitByEmailAddress);
				RaisePropertyChanged(() => VisitorCardNumberRangeStart);
			}
		}

		/// <summary>
		/// A null property name asks for errors on all properties, so any non-null result counts as
		/// an error.
		/// </summary>
		public bool HasErrors =>
			GetErrors(null) != null;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		void RaiseErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		public IEnumerable GetErrors(string propertyName)
		{
			// Example: "12a4" gives the numeric-only message and "0042" passes. An empty string
			// also fails, because the pattern needs at least one digit. A null value, or
			// IsSubmitting being false, gives no error.
			if (propertyName == null || propertyName == nameof(VisitorCardNumberRangeStart))
			{
				if (IsSubmitting
					&& VisitorCardNumberRangeStart != null)
				{
					if (!Regex.IsMatch(VisitorCardNumberRangeStart, "^[0-9]+$"))
					{
						return new[] { Properties.Resources.Number_range_can_only_include_numeric_characters };
					}
				}

			}
			return null;
		}

		#endregion
	}
}
