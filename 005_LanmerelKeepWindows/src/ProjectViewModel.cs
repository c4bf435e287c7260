/*
 * Edits a single Project record stored as a generic item. The typed properties read and write that
 * item through the base class's generic-property accessors, while the manager and alternate
 * manager are separate connected people loaded and saved with it. Create builds the POCO proxy,
 * Initialize loads the item and both connections in parallel, and Saving writes the item, then its
 * connections, then broadcasts RefreshRequired. Each instance also listens for that message, so
 * renaming a person updates matching manager names here. Validation only reports errors while
 * IsSubmitting is true, so a fresh form shows none until the first save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class ProjectViewModel : GenericDocumentViewModel<GenericInfo, ProjectModel>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Virtual, so the POCO proxy built in Create raises change notifications when the loaders
        /// below assign a new wrapper.
        /// </summary>
        public virtual AssociationViewModel Manager { get; set; }
        public virtual AssociationViewModel AlternateManager { get; set; }

        public String PurchaseOrder
        {
            get { return GetGenericProperty(() => PurchaseOrder); }
            set { SetGenericProperty(() => PurchaseOrder, value); }
        }

        public String Location
        {
            get { return GetGenericProperty(() => Location); }
            set { SetGenericProperty(() => Location, value); }
        }

        public DateTime StartDate
        {
            get { return GetGenericProperty(() => StartDate); }
            set { SetGenericProperty(() => StartDate, value); }
        }

        public DateTime EndDate
        {
            get { return GetGenericProperty(() => EndDate); }
            set { SetGenericProperty(() => EndDate, value); }
        }

        public Boolean Morning
        {
            get { return GetGenericProperty(() => Morning); }
            set { SetGenericProperty(() => Morning, value); }
        }

        public Boolean Afternoon
        {
            get { return GetGenericProperty(() => Afternoon); }
            set { SetGenericProperty(() => Afternoon, value); }
        }

        public Boolean Evening
        {
            get { return GetGenericProperty(() => Evening); }
            set { SetGenericProperty(() => Evening, value); }
        }

        public Boolean Weekends
        {
            get { return GetGenericProperty(() => Weekends); }
            set { SetGenericProperty(() => Weekends, value); }
        }

        public String Notes
        {
            get { return GetGenericProperty(() => Notes); }
            set { SetGenericProperty(() => Notes, value); }
        }

        protected ProjectViewModel(GenericInfo item) : base(item)
        {
            // register for messenger so that up here we can 
            // operate on anything after save.
            Messenger.Default.Register<RefreshRequired>(this, (x) =>
            {
                // Messages without a CommonName, such as the one Delete sends, are ignored here;
                // only a person whose key matches a manager slot is renamed.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    // turn on refreshing. in order to stop command from refired over and over.
                    this.IsRefreshing = true;

                    // handle manager
                    if (this.Manager?.Key == x.ItemKey)
                        this.Manager.CommonName = x.CommonName;

                    // handle alternate
                    if (this.AlternateManager?.Key == x.ItemKey)
                        this.AlternateManager.CommonName = x.CommonName;

                    // refreshing is all done.
                    this.IsRefreshing = false;
                }
            });
        }

        public static Task<ProjectViewModel> Create(FolderInfo folder, GenericInfo company = null)
        {
            var viewModel = ViewModelSource.Create(() => new ProjectViewModel((GenericInfo)company)); // had to cast here cease poco wants baseinfo but project is genericinfo
            // The caption falls back to New_Project only when CommonName is null here; an empty or
            // whitespace name gets the fallback only once CommonName changes and OnPropertyChanged
            // runs.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Project;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Programming/Project_16x16.png");
            viewModel.Folder = folder;

            return Task.FromResult<ProjectViewModel>(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // The three loads run concurrently; if any throws, the error is shown and the
                // document closes rather than showing a partial record.
                await Task.WhenAll(new Task[] { LoadItem(), LoadManager(), LoadAlternateManager() });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ProjectViewModel", "Initialize"), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                this.Close();
            }
        }

        private async Task LoadManager()
        {
            try
            {
                // A project without a key has never been stored and has no connections, so Manager
                // is left unset.
                if (this.Item.Key != null)
                {
                    var results = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Manager");
                    // SingleOrDefault yields null when no PersonInfo is connected, and the wrapper
                    // is still created around it; more than one connected person throws.
                    this.Manager = new AssociationViewModel(results.OfType<PersonInfo>().SingleOrDefault(), true);
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so Initialize reports it and closes
                // the document; once IsInitialized is true it is only passed to HandleException
                // and Manager keeps its previous value.
                if (!this.IsInitialized) throw ex;
                GlobalContext.HandleException(ex, "PersonViewModel", "LoadManager");
            }
        }

        private async Task LoadAlternateManager()
        {
            try
            {
                if (this.Item.Key != null)
                {
                    var results = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "AlternateManager");
                    this.AlternateManager = new AssociationViewModel(results.OfType<PersonInfo>().SingleOrDefault(), true);
                }
            }
            catch (Exception ex)
            {
                if (!this.IsInitialized) throw ex;
                GlobalContext.HandleException(ex, "PersonViewModel", "LoadAlternateManager");
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            // Keeps the caption in step with the name; a null, empty or whitespace name shows
            // New_Project.
            if (e.PropertyName == "CommonName")
                this.Caption = !String.IsNullOrWhiteSpace(this.CommonName) ? this.CommonName : Resources.New_Project;
        }

        public override async Task Saving()
        {
            try
            {
                // Enables the rules in GetErrors and re-raises CommonName and EndDate so bound
                // editors query their errors. Nothing here turns it back off, so after the first
                // save attempt errors update as the user types.
                this.IsSubmitting = true;

                // With a validation error nothing is written and no message is sent, so the
                // document stays dirty.
                if (!this.HasErrors)
                {
                    if (this.IsDirty)
                    {
                        // A null key means the record was never stored; the item returned by
                        // AddGenericAsync carries the new key and replaces Item before the
                        // connections and the message below use it.
                        if (this.Item.Key == null)
                        {
                            this.Item.TypeName = "Project";
                            // An item without Values is sent with an empty JSON object rather than
                            // null.
                            if (this.Item.Values == null) this.Item.Values = "{}";

                            this.Item = await GlobalContext.Client.AddGenericAsync(this.Folder, this.Item);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateGenericAsync(this.Item, false);
                        }
                    }

                    // save connections
                    await SetConnectedObject(this.Item, "Manager", this.Manager?.Item);
                    // Connections are saved even when the item itself was not dirty; an empty slot
                    // passes null.
                    await SetConnectedObject(this.Item, "AlternateManager", this.AlternateManager?.Item);

                    // send a message to refresh this
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = this.Folder.Key,
                        ForType = typeof(GenericInfo),
                        GenericTypeName = "Project",
                        ItemKey = this.Item.Key,
                        CommonName = this.Item.CommonName
                    });

                    // Tracking is reset only after every server call and the message succeed; if
                    // any throws, the catch shows the error and IsDirty stays true.
                    this.ChangeTrackers.Clear();
                    this.IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ProjectViewModel", "Saving"), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The caller's action is replaced with one that deletes the record on the server, asks
        /// listeners to refresh the folder, and closes this document, and that replacement is what
        /// base.Delete receives.
        /// </summary>
        public override void Delete(Action action)
        {
            //create a custom (or rebuild one) action to be called by base.Delete.
            //this pattern lets us get the messengers and such in here.
            action = new Action(async () =>
            {
                // The lambda is async void, so its errors cannot reach base.Delete; they are
                // caught and shown here, and the document stays open.
                try
                {
                    // delete a record in keep-server
                    await GlobalContext.Client.DeleteGenericAsync(this.Item);

                    // update our tree if this came from there
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = this.Folder.Key,
                        ForType = typeof(GenericInfo),
                        GenericTypeName = "Project",
                        ItemKey = this.Item.Key,
                    });

                    this.Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, "ProjectViewModel", "Delete"), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                }

            });

            base.Delete(action);
        }

        private bool isSubmitting;

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // CommonName and EndDate are raised too because their errors depend on this flag.
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => EndDate);
            }
        }

        /// <summary>
        /// Returns at most one message, from the first failing rule; a null propertyName checks
        /// every rule, as HasErrors does. Example: while submitting with an empty name and EndDate
        /// before StartDate, GetErrors(null) returns only the name message, while
        /// GetErrors("EndDate") returns the date message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            // validates name
            if (propertyName == null || propertyName == "CommonName")
                if (IsSubmitting && String.IsNullOrEmpty(CommonName))
                    return new List<string> { Resources.Please_enter_a_display_name };

            // validate end date
            if (propertyName == null || propertyName == "EndDate")
                if (IsSubmitting && EndDate < StartDate)
                    return new List<string> { Resources.Start_date_cannot_be_greater_than_end_date };

            // Null rather than an empty list signals no errors, which HasErrors relies on.
            return null;
        }

        #region Interface Implementation

        [Display(AutoGenerateField = false)]
        public bool HasErrors
        {
            get
            {
                // True only while IsSubmitting is set and at least one rule fails.
                return GetErrors(null) != null;
            }
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

    }
}
