namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm;
    using DevExpress.Xpf.Core;
    using DevExpress.Mvvm.POCO;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public class GlobalSearchViewModel : ListViewModel<GlobalSearchItemViewModel>
    {
		private const int PAGE_SIZE = 200;

		public virtual FilterTypeModel FilterType { get; set; }
		public virtual bool IsRefreshing { get; set; }
		public virtual string SearchText { get; set; }
		public virtual string[] Tags { get; set; }
		public virtual bool IncludeChildFolders { get; set; }

		DelegateCommand defaultCommand;
		public DelegateCommand DefaultCommand
		{
			get { return defaultCommand; }
			set
			{
				if (defaultCommand == value)
				{
					return;
				}

				defaultCommand = value;
				RaisePropertyChanged(nameof(DefaultCommand));
			}
		}

		public virtual ObservableCollection<FolderInfo> Folders { get; set; }

		List<int> LoadedPages { get; set; } = new List<int>();

		int LoadedResultCount { get; set; }

		public virtual ObservableCollection<GlobalSearchItemViewModel> GlobalSearchItems { get; set; } = new ObservableCollection<GlobalSearchItemViewModel>();

		private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

		protected GlobalSearchViewModel()
		{
			Messenger.Default.Register<RefreshRequired>(this, (x) =>
			{
				if (x.ItemKey != null)
				{
					if(x.CommonName != null)
					{
						// Check if an object the user is updating is present on this panel and if so update the object name.
						var items = GlobalSearchItems.Where(y => y.Item.Key == x.ItemKey);

						foreach (var item in items)
						{
							item.CommonName = x.CommonName;
						}
					}

					if (x.Tags != null)
					{
						// Check if an object the user is updating is present on this panel and if so update the object tags.
						var items = GlobalSearchItems.Where(y => y.Item.Key == x.ItemKey);

						foreach (var item in items)
						{
							// Only string entries from the message tags are kept. Because the
							// change is made on Item, Tags must be raised by hand.
							item.Item.Tags = x.Tags.OfType<string>().ToArray();
							item.RaisePropertyChanged(y => y.Tags);
						}
					}
				}
			});
		}

		public static Task<GlobalSearchViewModel> Create(FolderInfo folder, FilterTypeModel filterType, string searchText, string[] tags, bool includeChildFolders)
		{
			var viewModel = ViewModelSource.Create(() => new GlobalSearchViewModel());

			viewModel.Folder = folder;
			viewModel.IncludeChildFolders = includeChildFolders;
			viewModel.FilterType = filterType;
			viewModel.SearchText = searchText;
			viewModel.Tags = tags;
			viewModel.Caption = Properties.Resources.Global_Search;
			viewModel.CaptionImage = DXImageHelper.GetImageSource("Images/Zoom/Zoom_16x16.png");
			viewModel.Key = "GlobalSearchViewModel";
			viewModel.TargetName = DocumentHostKey;

			return Task.FromResult(viewModel);
		}

		protected override async Task Initialize()
		{
			await Search();
		}

		// Escapes the text as a literal regex prefix inside a single-quoted query string.
		private static string EscapeForQuery(string text)
		{
			// Regex.Escape makes the text match literally. Backslashes are then doubled and quotes
			// escaped so the pattern survives the single-quoted query string.
			return Regex.Escape(text).Replace("\\", "\\\\").Replace("'", "\\'");
		}

		public async Task Search(int itemCount = 0)
		{
			try
			{
				// Can start a new search if the displayed items matches the current list of loaded items.
				if (GlobalSearchItems.Count == itemCount)
				{
					// The page index is based on whole pages of results returned by the server,
					// before any client-side filtering. For example, 400 loaded results gives page 2.
					int page = LoadedResultCount / PAGE_SIZE;
					// Do not request pages we have already requested.
					if (LoadedPages.Contains(page) == false)
					{
						LoadedPages.Add(page);

						var searchTerm = string.IsNullOrEmpty(SearchText) == false ? $", CommonName : {{ $regex: '^{EscapeForQuery(SearchText)}', $options: 'i' }}" : "";
						// If the filter selected is "Reader" include all panel types.
						var filterText = FilterType?.Type == "type:Reader" ? $"{{ $or: [ {{ _t: 'DorveviaReader'{searchTerm}}},  {{ _t: 'EngageReader'{searchTerm}}} ] }}" :
										 FilterType?.Type == "type:Generic" ? $"type:Generic {{ TypeName : '{FilterType.GenericType}' {searchTerm}}}" :
										 FilterType != null ? $"{FilterType.Type} {SearchText}" : SearchText;

						var searchObjectsTask = GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder, filterText, page, PAGE_SIZE, IncludeChildFolders, IncludeChildFolders, Tags);

						// Allow for the cancelation of the search task. Break if stopped.
						var task = await Task.WhenAny(
							searchObjectsTask,
							Task.Delay(Timeout.Infinite, CancellationTokenSource.Token)
						);

						if (task == searchObjectsTask)
						{
							var results = (await searchObjectsTask);

							LoadedResultCount += results?.Count() ?? 0;

							if(FilterType?.Type == "type:Folder")
							{
								// The Folder filter is applied on the client by exact type, so
								// subclasses of FolderInfo are left out.
								results = results.Where(x => x.GetType() == typeof(FolderInfo));
							}

							if (results != null)
							{
								// Only display objects the user has the correct DataMask for.
								foreach (var item in results.Where(x =>
									GlobalContext.IsReadOnly(x) == false &&
									(
										// Exclude certain objects.
										x is EventTypeInfo == false && // EventTypes
										x is LdapQueryInfo == false && // LDAPQueries
										x is ImageInfo == false && // Images, used in badge print layout layers
										x is FloorplanItemInfo == false && // Floorplan Group Items
										x is BadgeTypeFieldInfo == false &&
										GlobalContext.ExcludedGenericTypes.Contains(((x as GenericInfo)?.TypeName)) == false && // TimeZone, Badge Stations, Anything set to CollectionTypeOptions.Hidden
										(// Only include inputs and outputs linked to a reader.
											x is DorveviaInputInfo == false &&
											x is DorveviaOutputInfo == false ||
											x.ObjectLinks.Any(y => y.Relation == "Reader")
										)
									)
								))
								{
									// Items are added one at a time, so the grid shows results
									// while they are still arriving.
									GlobalSearchItems.Add(await GlobalSearchItemViewModel.Create(item));
								}
							}
						}
					}
				}
			}
			catch (Exception error)
			{
				DXMessageBox.Show(GlobalContext.HandleException(error, nameof(GlobalSearchViewModel), nameof(Search)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public async Task Refresh()
		{
			// Cancelling before swapping the source releases any pending search wait. Loaded pages
			// are cleared so that page 0 can be requested again.
			CancellationTokenSource.Cancel();
			CancellationTokenSource = new CancellationTokenSource();
			ItemsCollection.Clear();
			GlobalSearchItems.Clear();
			LoadedPages.Clear();
			LoadedResultCount = 0;
			await Search();
		}
	}
}
