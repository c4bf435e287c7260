/*
 * Shows one folder's people as a list filled from server searches in three ways: LoadData fetches
 * one page at a time, SearchLetter applies a single-letter filter, and LoadAllPeople streams every
 * person. Typing in the search box is debounced by a one-shot timer. When it fires, it switches to
 * the dispatcher, clears the rows and the record of loaded pages, and reloads from page 0. For
 * each person loaded through LoadData or LoadAllPeople, a CustomData object is built from its
 * metadata, and InitializeProperties flattens that object into a tree of property rows. A
 * messenger subscription reloads the list and the count when people or card assignments change in
 * this folder, and patches a single row when its notes change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson.Serialization;

namespace Lanmerel.Keep.Windows
{
    public class PeopleListViewModel : ListViewModel<PeopleListItemViewModel>
    {
        /// <summary>
        /// Number of people asked for per search call. A page index is a row count divided by this,
        /// so with 1000 rows loaded, LoadData(1000) asks for page 1.
        /// </summary>
        public const    int     PAGE_SIZE = 1000;
        /// <summary>
        /// Set while a refresh reload is in flight, so a second RefreshRequired arriving meanwhile
        /// does not start another clear-and-load.
        /// </summary>
        private         bool    IsRefreshing { get; set; }
        /// <summary>
        /// Indexes of pages already requested, checked before each request so a page is not fetched
        /// twice; it is cleared every time the rows are cleared.
        /// </summary>
        private         List<int> LoadedPages { get; } = new List<int>();
        /// <summary>
        /// Starts as an empty sequence so it is never null before LoadCustomForms replaces it.
        /// </summary>
        private         IEnumerable<CustomFormItemViewModel> CustomForms { get; set; } = new CustomFormItemViewModel[0];

        public virtual  string  SearchText { get; set; }
        public virtual  Letter  Letter { get; set; } 
        /// <summary>
        /// One-shot debounce timer, replaced on every search text change.
        /// </summary>
        private         Timer   Timer { get; set; }

        public              long    PeopleCount { get; set; }
        public              bool    IsAllPeopleLoaded { get; set; }

        /// <summary>
        /// Called after the virtual SearchText changes, by the change notification of the POCO view
        /// model made in Create. Each call drops the pending timer and starts a new one, so only
        /// the last change within 500 ms reaches Search.
        /// </summary>
        public void OnSearchTextChanged()
        {
            // If the previous search is still waiting to fire, then cancel it
            if (Timer != null)
                Timer.Dispose();

            // Set a new timer to fire after 500 ms
            Timer = new Timer(Search, null, 500, -1);
        }

        /// <summary>
        /// Runs on a timer thread, so the work is posted to the dispatcher before it touches the
        /// bound collection.
        /// </summary>
        private void Search(object state)

        {
            DispatcherService.BeginInvoke(async () =>
            {
                ItemsCollection.Clear();

                LoadedPages.Clear();

                // Free text and a letter filter are exclusive, so the letter is reset.
                Letter = Letter.None;

                // With the rows just cleared, the default itemCount of 0 matches the count, so
                // page 0 is fetched.
                await LoadData();
            });
        }

        /// <summary>
        /// Toggles the letter filter: picking the current letter again clears it and goes back to
        /// paged loading, while another letter replaces the rows with one search of at most
        /// PAGE_SIZE matches.
        /// </summary>
        public async Task SearchLetter(Letter letter)
        {
            ItemsCollection.Clear();

            LoadedPages.Clear();

            // With B selected, picking B gives None and picking C gives C.
            Letter = (Letter == letter) ? Letter.None : letter;

            SearchText = null;

            // Setting SearchText above restarts the debounce timer, so it is disposed here to stop
            // that pending Search from wiping the letter results.
            Timer?.Dispose();

            if (Letter == Letter.None)
            {
                await LoadData();
            }
            else
            {
                // Matches people whose text starts with the letter, ignoring case. Results that
                // are not PersonInfo are dropped by OfType.
                IEnumerable<PersonInfo> people = (await GlobalContext.Client.SearchAsync(Folder, $"type:Person /^{Letter.ToString()}/i", 0, PAGE_SIZE)).OfType<PersonInfo>();

                ItemsCollection.AddRange(people.Select(x => new PeopleListItemViewModel(x)));
            }
        }

        /// <summary>
        /// Protected so that instances come from Create through ViewModelSource.
        /// </summary>
        protected PeopleListViewModel()
        {
            TargetName = DocumentHostKey;

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // A reload only happens for person or card assignment changes in this folder, and
                // only while no reload is already running.
                if (x.FolderKey == Folder.Key && (x.ForType == typeof(PersonInfo) || x.ForType == typeof(CardAssignmentInfo)) && !IsRefreshing)
                {
                    IsRefreshing = true;

                    ItemsCollection.Clear();

                    LoadedPages.Clear();

                    // The list and the count are reloaded in parallel. Because the rows were
                    // cleared, LoadData fetches page 0.
                    await Task.WhenAll
                    (
                        LoadData(),
                        LoadPeopleCount()
                    );

                    IsRefreshing = false;
                }

                // Note updates are handled apart from the refresh guard and change only the
                // matching row. SingleOrDefault throws if two rows share the key.
                if (x.ForType == typeof(NoteInfo))
                {
                    PeopleListItemViewModel peopleListItemViewModel = ItemsCollection.SingleOrDefault(y => y.Key == x.ItemKey);

                    if (peopleListItemViewModel != null)
                    {
                        peopleListItemViewModel.Item.Notes = (NoteInfo[])x.Object;

                        // Notes was set on the underlying item, so the row raises Note itself so
                        // that bindings read it again.
                        peopleListItemViewModel.RaisePropertyChanged("Note");
                    }
                }
            });
        }

        /// <summary>
        /// Completes at once; ViewModelSource.Create builds the POCO subclass that adds change
        /// notifications to the virtual properties.
        /// </summary>
        public static Task<PeopleListViewModel> Create(FolderInfo folder)
        {
            return Task.FromResult(ViewModelSource.Create(() => new PeopleListViewModel
            {
                Folder         = folder,

                Caption        = Keep.Windows.Properties.Resources.People_List,
                CaptionImage   = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Pages/PageOrientation_16x16.png")
            }));
        }

        /// <summary>
        /// Custom forms load first, then the rows and the count together. Before IsInitialized is
        /// set, the loaders rethrow, so any failure lands here: a message is shown and the view
        /// closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await LoadCustomForms();

                await Task.WhenAll(LoadData(), LoadPeopleCount());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);

                this.Close();
            }
        }

        /// <summary>
        /// itemCount is the number of rows the caller last saw. The load goes on only if it still
        /// equals the current count, so a call that arrives after a clear or a concurrent load does
        /// nothing.
        /// </summary>
        public async Task LoadData(int itemCount = 0)
        {
            try
            {
                if (ItemsCollection.Count() == itemCount)
                {
                    int pageIndex = itemCount / PAGE_SIZE;

                    if (!LoadedPages.Contains(pageIndex))
                    {
                        // Recorded before the await, so a second call for the same page during the
                        // request is skipped.
                        LoadedPages.Add(pageIndex);

                        // The text is placed inside single-quoted regex strings in the query.
                        // Regex.Escape comes first, then backslashes are doubled and quotes
                        // escaped: a.b becomes a\\.b and o'b becomes o\'b.
                        string searchPattern = !string.IsNullOrWhiteSpace(SearchText) ? Regex.Escape(SearchText).Replace("\\", "\\\\").Replace("'", "\\'") : SearchText;

                        // Matches a case-insensitive prefix across names, linked names, tags,
                        // address parts and displayed card numbers. Text that parses as a long
                        // also matches EncodedCardNumber exactly. With no text, every person is
                        // paged.
                        List<PeopleListItemViewModel> people = (await GlobalContext.Client.SearchAsync(Folder, !string.IsNullOrWhiteSpace(SearchText) ? $"type:Person {{ $or: [ {{ GivenName : {{ $regex : '^{searchPattern}', $options : 'i' }} }}, {{ Surname : {{ $regex: '^{searchPattern}', $options: 'i' }} }}, {{ CommonName : {{ $regex : '^{searchPattern}', $options : 'i' }} }}, {{ 'ObjectLinks.CommonName' : {{ $regex : '^{searchPattern}', $options : 'i' }} }},{{ Tags : {{ $regex : '^{searchPattern}', $options : 'i' }} }}, {{ 'Addresses.MailTo' : {{ $regex : '^{searchPattern}', $options : 'i' }} }},{{ 'Addresses.Number' : {{ $regex : '^{searchPattern}', $options : 'i' }} }},{{ 'Addresses.Street' : {{ $regex : '^{searchPattern}', $options : 'i' }} }},{{ 'CardAssignments.DisplayCardNumber' : {{ $regex : '^{searchPattern}', $options : 'i' }} }}, { (long.TryParse(SearchText, out long cardNumber) ? $"{{ 'CardAssignments.EncodedCardNumber' : {SearchText} }}" : "") } ] }}" : "type:Person", pageIndex, PAGE_SIZE)).OfType<PersonInfo>().Select(x => new PeopleListItemViewModel(x)).ToList();

                        foreach(PeopleListItemViewModel person in people)
                        {
                            // Each person has its own try, so bad metadata on one person is
                            // reported without stopping the others, and that person is still
                            // added.
                            try
                            {
                                person.CustomData = new ExpandoObject();

                                // Each metadata entry becomes a CustomData member named by its
                                // Application, holding its Values deserialised from BSON.
                                person.CustomData.AddRange(person.Item.Metadata.Select(x => new KeyValuePair<string, object>(x.Application, BsonSerializer.Deserialize<ExpandoObject>(x.Values))));

                                InitializeProperties(person.Properties, "CustomData", person.CustomData);
                            }
                            catch (Exception ex)
                            {
                                GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadData));
                            }
                        }

                        this.ItemsCollection.AddRange(people);
                    }
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so that Initialize can report it and
                // close. Afterwards it is only reported and the view stays open.
                if (!IsInitialized)
                    throw ex;
                else
                    GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadData));
            }
        }

        public async Task LoadCustomForms()
        {
            try
            {
                // Forms are only fetched with read permission on Generic; otherwise CustomForms
                // stays empty.
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    IEnumerable<GenericInfo> generics =  await GlobalContext.Client.GetGenericsAsync(GlobalContext.CurrentFolder, "CustomForm");

                    CustomForms = generics.Select(x => CustomFormItemViewModel.Create(x));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                else
                    GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadCustomForms));
            }
        }

        public async Task LoadPeopleCount()
        {
            try
            {
                PeopleCount = await GlobalContext.Client.GetObjectCountsAsync(Folder, "Person", false);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                else
                    GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadPeopleCount));
            }
        }

        /// <summary>
        /// IsInitialized is false for the whole load, so any loader call that fails meanwhile
        /// rethrows. The catch below does not rethrow, so the flag is always set back at the end.
        /// </summary>
        public async Task LoadAllPeople()
        {
            IsInitialized = false;

            try
            {
                ItemsCollection.Clear();

                LoadedPages.Clear();

                Letter		= Letter.None;

                using (SearchStream reader = await SearchStream.Create(GlobalContext.Client, Folder, "type:Person", GlobalContext.IsEnterpriseInstance(Folder), false))
                {
                    List<PeopleListItemViewModel>   items = new List<PeopleListItemViewModel>();

                    while (await reader.ReadAsync())
                    {
                        BaseInfo allInfoResult = reader.BaseInfo;

                        items.Add(new PeopleListItemViewModel(allInfoResult as PersonInfo));
                    }

                    // Marks every page covered by the streamed rows as loaded so LoadData won't
                    // fetch them again. 2500 rows give 2500/1000+1 = 3 pages, 0 to 2.
                    LoadedPages.AddRange(Enumerable.Range(0, (items.Count() / PAGE_SIZE) + 1));

                    ItemsCollection.AddRange(items);

					// There is no per-person try here, so one bad metadata entry ends the load in
					// the outer catch and leaves IsAllPeopleLoaded false.
					foreach(PeopleListItemViewModel person in ItemsCollection)
					{
						person.CustomData = new ExpandoObject();

						person.CustomData.AddRange(person.Item.Metadata.Select(x => new KeyValuePair<string, object>(x.Application, BsonSerializer.Deserialize<ExpandoObject>(x.Values))));

						InitializeProperties(person.Properties, "CustomData", person.CustomData);
					}
				}

                IsAllPeopleLoaded  = true;
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadAllPeople)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Adds one row per member of the object. A nested ExpandoObject also gets child rows under
        /// its own row, with the path extended, as in CustomData.Visitor.VisitorClassification.
        /// Ordering by a bool puts plain values before nested objects.
        /// </summary>
        private void InitializeProperties(ObservableCollection<PropertyViewModel> properties, string path, ExpandoObject expandoObject)
        {
            if(expandoObject != null)
            {
                foreach (KeyValuePair<string, dynamic> commonViewInfo in expandoObject.OrderBy(x => x.Value is ExpandoObject))
                {
                    PropertyViewModel propertyViewModel = null;

                    // A list made only of strings is shown joined, so ["a","b"] gives "a, b", and
                    // an empty list gives "".
                    if (commonViewInfo.Value is IEnumerable<object> && ((IEnumerable<object>)commonViewInfo.Value).All(x => x is string))
                        propertyViewModel = new PropertyViewModel
                        {
                            Property    = commonViewInfo.Key.AddSpacesToSentence(true),
                            Path        = path + $".{commonViewInfo.Key}",
                            Value       = string.Join(", ", ((IEnumerable<object>)commonViewInfo.Value).Select(x => (string)x))
                        };
                    else if (commonViewInfo.Value is DateTime)
                    {
                        ((IDictionary<string, object>)expandoObject)[commonViewInfo.Key]	= ((DateTime)commonViewInfo.Value).ToLocalTime();

                        // The local time is written back into the object as well, so CustomData
                        // matches the row. OrderBy has already buffered the members, so the write
                        // does not upset the loop.
                        propertyViewModel	                = new PropertyViewModel
                        {
                            Property    = commonViewInfo.Key.AddSpacesToSentence(true),
                            Path        = path + $".{commonViewInfo.Key}",
                            Value       = ((DateTime)commonViewInfo.Value).ToLocalTime()
                        };
                    }
                    else
                    {
                        propertyViewModel = new PropertyViewModel
                        {
                            Property    = commonViewInfo.Key.AddSpacesToSentence(true),
                            Path        = path + $".{commonViewInfo.Key}",
                            Value       = commonViewInfo.Value
                        };

                        // This path's value is cast to VisitorClassificationType, and its display
                        // name replaces it in both the object and the row.
                        if (propertyViewModel.Path == "CustomData.Visitor.VisitorClassification")
                        {
                            ((IDictionary<string, object>)expandoObject)[commonViewInfo.Key]	= ((VisitorClassificationType)commonViewInfo.Value).GetDisplayName();
                            propertyViewModel.Value	            = ((VisitorClassificationType)commonViewInfo.Value).GetDisplayName();
                        }
                    }

                    properties.Add(propertyViewModel);

                    // The nested object keeps its own row, with the object as its Value, and its
                    // members become that row's children.
                    if (commonViewInfo.Value is ExpandoObject)
                        InitializeProperties(propertyViewModel.Properties, path + $".{commonViewInfo.Key}", (ExpandoObject)commonViewInfo.Value);
                }
            }
        }

        public void AddPerson()
        {
            Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await PersonViewModel.Create(Folder) });
        }

        public void ViewExpiringCards()
        {
            // The key includes the folder key, so each folder's view is keyed apart.
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"ViewExpiringCardsViewModel{Folder.Key}", ViewModelFactory = async () => await ViewExpiringCardsViewModel.Create(Folder) });
        }

        public void LanmerelOneManagement()
        {
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"LanmerelOneManagementViewModel{Folder.Key}", ViewModelFactory = async () => await LanmerelOneManagementViewModel.Create(Folder) });
        }
    }
}
