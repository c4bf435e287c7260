/*
 * Lists the card assignments of people in a folder whose expiry falls inside a chosen date window,
 * and lets the user move those expiries to a new date. The view forwards load and unload to its
 * panel view model. It prints its grid when a Print message names its panel key, and it drops its
 * messenger registration once the view model reports it is closed. The view model reloads whenever
 * either date bound changes, streaming an aggregation result into CardAssignments. Extend asks for
 * a new date, calls the server until nothing more is updated, then reloads. Validation of
 * ExpiresAfter is active only while IsSubmitting is set.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lanmerel.Keep.Windows
{
    public partial class ViewExpiringCardsView : UserControl
    {
        /// <summary>
        /// Typed copy of DataContext, kept so the property-changed handler can be detached from the
        /// previous view model when the context changes.
        /// </summary>
        private ViewExpiringCardsViewModel ViewExpiringCardsViewModel { get; set; }
        public ViewExpiringCardsView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // Print requests go to every view registered under the Print token, so the key check
            // lets only the panel whose Key matches print its own grid, titled with the folder's
            // name.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)ExpiringCards.View,
                    $"{Properties.Resources.Expiring_Cards_Report} {Properties.Resources._in} {ViewExpiringCardsViewModel.Folder.CommonName}");
                }
            });
            // Load and unload go to whatever PanelViewModel is the DataContext at that moment; the
            // cast needs the context to be set by then.
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };

        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewExpiringCardsViewModel != null)
                ViewExpiringCardsViewModel.PropertyChanged -= PropertyChanged;
            ViewExpiringCardsViewModel = (ViewExpiringCardsViewModel)DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (ViewExpiringCardsViewModel != null)
                ViewExpiringCardsViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewExpiringCardsViewModel.IsClosed))
            {
                // Once the view model reports IsClosed, every messenger registration held for this
                // view is removed, so a closed panel no longer answers print requests.
                if (ViewExpiringCardsViewModel.IsClosed)
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }

    }

    public partial class ViewExpiringCardsViewModel : ListViewModel<ViewExpiringCardsItemViewModel>
    {
        #region CTOR

        #endregion

        #region STATE
        public virtual bool IsLoadingData { get; set;}

        /// <summary>
        /// ViewModelSource's generated type calls this whenever IsLoadingData changes, so bindings
        /// to ShowLoading re-evaluate.
        /// </summary>
        public void OnIsLoadingDataChanged()
        {
            RaisePropertyChanged(() => ShowLoading);
        }

        public virtual bool IsExtendingCards { get; set;}

        public void OnIsExtendingCardsChanged()
        {
            RaisePropertyChanged(() => ShowLoading);
        }

        /// <summary>
        /// For example, with IsLoaded true and IsExtendingCards true the indicator shows even when
        /// no query runs; before the panel is loaded it stays hidden whatever the flags are.
        /// </summary>
        public override bool ShowLoading => IsLoaded && (IsLoadingData || IsExtendingCards);
        #endregion

        #region PROPS
        /// <summary>
        /// Exclusive lower bound of the window; when it is null, the query and Extend use the
        /// current UTC time instead.
        /// </summary>
        public virtual DateTime? ExpiresAfter { get; set;}

        /// <summary>
        /// Any change to either bound triggers a full reload, which runs fire-and-forget from the
        /// generated setter.
        /// </summary>
        protected async void OnExpiresAfterChanged()
        {
            await LoadData();
        }
        /// <summary>
        /// Inclusive upper bound; it starts one month from today's date.
        /// </summary>
        public virtual DateTime ExpiresBefore { get; set;} = DateTime.Today.AddMonths(1);

        protected async void OnExpiresBeforeChanged()
        {
            await LoadData();
        }
        /// <summary>
        /// Number of rows loaded, capped at 10000 by LoadData; Extend reuses it as a countdown of
        /// cards still to update.
        /// </summary>
        public virtual int ExpiringCardsCount { get; set; }
        public virtual ObservableCollection<ViewExpiringCardsItemViewModel> CardAssignments { get; set; } = new ObservableCollection<ViewExpiringCardsItemViewModel>();
        #endregion
        #region METHODS
        /// <summary>
        /// Built through ViewModelSource so the virtual properties get change notification and
        /// their On...Changed hooks; the result is wrapped in a completed task to fit an
        /// asynchronous factory shape.
        /// </summary>
        public static Task<ViewExpiringCardsViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new ViewExpiringCardsViewModel());
            result.Caption = Properties.Resources.Expiring_Cards;
            result.CaptionImage = DXImageHelper.GetImageSource("Images/Scheduling/SwitchTimeScalesTo_16x16.png");
            result.Folder = folder;
            result.TargetName = DocumentHostKey;
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
           await LoadData();
        }

        public async Task LoadData()
        {
            try
            {
                IsLoadingData = true;
                // Keep only Person documents, unwind so each card assignment becomes its own
                // document, keep those whose ExpiresOn is after ExpiresAfter (or now, in UTC) and
                // no later than ExpiresBefore, then project only the assignment and the name. A
                // person with three cards, two of them in range, yields two rows.
                BsonDocument[] aggregateQuery =
                {
                    new BsonDocument {{"$match", new BsonDocument {{ "_t", "Person" } }}},
                    new BsonDocument {{"$unwind", "$CardAssignments"}},
                    new BsonDocument {
                        {
                            "$match", new BsonDocument {
                                {
                                    "CardAssignments.ExpiresOn", new BsonDocument {
                                        {"$gt", ExpiresAfter != null ? ((DateTime)ExpiresAfter).ToUniversalTime() : DateTime.UtcNow},
                                        {"$lte", ExpiresBefore}
                                    }
                                }
                            }
                        }
                    },
                    new BsonDocument {
                        {
                            "$project", new BsonDocument {
                                {"CardAssignments", 1},
                                {"CommonName", 1}
                            }
                        }
                    }
                };
                var searchAsyncTask = await AggregateStream.Create(GlobalContext.Client, Folder, "KeepObjects", aggregateQuery);
                // The list is cleared only after the stream opens, so a failure to start the query
                // leaves the previous rows in place.
                CardAssignments.Clear();
                ExpiringCardsCount = 0;
                while (await searchAsyncTask.ReadAsync())
                {
                    // After the unwind, CardAssignments is a single subdocument, so its fields are
                    // read directly and turned into strings for the row.
                    var cardNumber = searchAsyncTask.Document["CardAssignments"]["DisplayCardNumber"].ToString();
                    var personName = searchAsyncTask.Document["CommonName"].ToString();
                    var activeOn = searchAsyncTask.Document["CardAssignments"]["ActiveOn"].ToString();
                    var encodedCardNumber = searchAsyncTask.Document["CardAssignments"]["EncodedCardNumber"].ToString();
                    var expiresOn = searchAsyncTask.Document["CardAssignments"]["ExpiresOn"].ToString();
                    var result = new ViewExpiringCardsItemViewModel(personName, cardNumber,
                        encodedCardNumber, activeOn, expiresOn);
                    CardAssignments.Add(result);
                    // The count is refreshed on each row, so the bound total grows while the
                    // stream is read.
                    ExpiringCardsCount = CardAssignments.Count();
                    //prevent memory leaks when system has 100s of thousands of cards
                    if (ExpiringCardsCount >= 10000) break;

                }
            }
            catch (Exception exception)
            {
                // During Initialize the error is rethrown to the caller; after initialization it
                // is reported through the global handler instead.
                if (!IsInitialized) throw;
                GlobalContext.HandleException(exception, nameof(ViewExpiringCardsViewModel), nameof(LoadData));
            }

            IsLoadingData = false;
        }

        /// <summary>
        /// Asks for a new expiry date and, if the user confirms, sends the same window to the
        /// server until the remaining count reaches zero or a call updates nothing, then reloads
        /// the list.
        /// </summary>
        public async Task Extend()
        {
            try
            {
                IsSubmitting = true;
                // The previous line sets IsSubmitting, which makes the ExpiresAfter rule active,
                // so an ExpiresAfter in the past stops the extension here.
                if (!HasErrors)
                {
                    var viewExpiringCardsExpiryVm = ExtendCardsExpiryViewModel.ShowDialog(ExpiresBefore);
                    if (viewExpiringCardsExpiryVm.ButtonResult == PromptButtons.Ok)
                    {
                        // The CardsUpdated of this first call is compared with the number of rows
                        // shown. A mismatch, such as 12000 against the 10000 loaded, asks the user
                        // to confirm before continuing.
                        var response = await GlobalContext.Client.ExtendCardExpiry(Folder, ExpiresBefore, ExpiresAfter ?? DateTime.UtcNow, viewExpiringCardsExpiryVm.NewExpiryDate);
                        if (response.CardsUpdated == CardAssignments.Count())
                        {
                            IsExtendingCards = true;
                            // Each further call passes false as the last argument and subtracts
                            // what it updated. For example, 10000 rows with calls updating 4000,
                            // 4000 and 2000 end at zero after three calls.
                            while (ExpiringCardsCount > 0 && response.CardsUpdated != 0)
                            {
                                response = await GlobalContext.Client.ExtendCardExpiry(Folder, ExpiresBefore, ExpiresAfter ?? DateTime.UtcNow, viewExpiringCardsExpiryVm.NewExpiryDate, false);
                                ExpiringCardsCount-=response.CardsUpdated;
                            }
                        }
                        else if (DXMessageBox.Show($"{Properties.Resources.Card_Assignments_to_be_Extended_within_this_date_range_is} {response.CardsUpdated}. {Properties.Resources.We_only_display_the_first_10000} {Properties.Resources.do_you_wish_to_continue}", Properties.Resources.Notification, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                            IsExtendingCards = true;
                            while (ExpiringCardsCount > 0 && response.CardsUpdated != 0)
                            {
                                response = await GlobalContext.Client.ExtendCardExpiry(Folder, ExpiresBefore, ExpiresAfter ?? DateTime.UtcNow, viewExpiringCardsExpiryVm.NewExpiryDate, false);
                                ExpiringCardsCount -= response.CardsUpdated;
                            }
                        }
                        // The reload runs after either branch, including when the user cancels the
                        // confirmation.
                        await LoadData();
                    }
                }
            }
            catch (FlurlHttpException flurlHttpException)
            {
                // JSON error bodies are shown as sent; any other HTTP failure is reported as a
                // general error.
                if (GlobalContext.IsValidJson(await flurlHttpException.GetResponseStringAsync()))
                {
                    var error = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(
                        await flurlHttpException.GetResponseStringAsync());

                    // A JSON body without an Error key shows no message. An Error of
                    // DuplicatePinCode shows the localized PIN message, and any other Error shows
                    // the body's Message field.
                    if (error.Any(x => x.Key == "Error"))
                    {
                        DXMessageBox.Show(
                            error.Any(x => x.Key == "Error" && (x.Value as string) == "DuplicatePinCode")
                                ? Properties.Resources.PIN_Code_already_in_use
                                : (string)((IDictionary<string, object>)error)["Message"], Properties.Resources.Error, MessageBoxButton.OK,
                            MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }
                else
                {
                    GlobalContext.DisplayError(nameof(ViewExpiringCardsViewModel), nameof(Extend), flurlHttpException);
                }
            }
            catch (Exception exception)
            {
                // HandleException returns the text that the message box shows.
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(ViewExpiringCardsViewModel), nameof(Extend)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

            IsExtendingCards = false;
        }
        #endregion

    }

    public partial class ViewExpiringCardsViewModel : INotifyDataErrorInfo
    {
        private bool isSubmitting = false;

        /// <summary>
        /// Raising a change for ExpiresAfter too makes bindings query GetErrors again, so the
        /// validation message appears or clears as submission starts.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(()=>IsSubmitting);
                RaisePropertyChanged(()=>ExpiresAfter);
            }
        }

        /// <summary>
        /// A null name and the ExpiresAfter name both check the same single rule. With IsSubmitting
        /// true, an ExpiresAfter of yesterday returns the error, while a null ExpiresAfter compares
        /// as false and passes.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(ExpiresAfter))
            {
                if (IsSubmitting && ExpiresAfter < DateTime.Now)
                {
                    return new List<string>()
                        { Properties.Resources.Expires_after_cannot_be_less_than_now };
                }
            }

            return null;
        }

        /// <summary>
        /// Derived from the whole-object query on each read rather than stored.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
    }
}
