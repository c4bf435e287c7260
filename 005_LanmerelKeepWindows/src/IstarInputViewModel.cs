namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Lanmerel.Keep.Windows.Properties;

    /// <summary>
    /// IstarInputViewModel class
    /// </summary>
    public class IstarInputViewModel : DocumentViewModel<iStarInputInfo>, INotifyDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Backing field for IsSubmitting; the display-name rule in GetErrors applies only while it
        /// is true, so it stays false until the first save.
        /// </summary>
        private bool isSubmitting;

        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IstarInputViewModel"/> class.
        /// </summary>
        /// <param name="item">item</param>
        public IstarInputViewModel(iStarInputInfo item)
            : base(item)
        {
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets Index
        /// </summary>
        public int Index
        {
            get { return GetItemProperty(() => Index); }
            set { SetItemProperty(() => Index, value, null); }
        }

        /// <summary>
        /// Gets or sets ResistorConfig
        /// </summary>
        public string ResistorConfig
        {
            get { return GetItemProperty(() => ResistorConfig); }
            set { SetItemProperty(() => ResistorConfig, value, null); }
        }

        /// <summary>
        /// Gets or sets Door
        /// </summary>
        public iStarDoorInfo Door { get; set; }

        /// <summary>
        /// Gets or sets Controller
        /// </summary>
        public iStarControllerInfo Controller { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets a value indicating whether gets show loading
        /// </summary>
        /// <remarks>
        /// If this document is still initializing, then, by default, don't click the save button
        /// </remarks>
        public override bool ShowLoading => this.IsActive && !this.IsInitialized;
        #endregion

        /// <summary>
        /// Called when create an instance of <see cref="IstarInputViewModel"/>
        /// </summary>
        /// <param name="folder">folder of element</param>
        /// <param name="door">the given door</param>
        /// <param name="controller">the given controller</param>
        /// <param name="input">the object type component</param>
        /// <param name="type">source Type</param>
        /// <returns>A <see cref="Task"/> instance.</returns>
        public static Task<IstarInputViewModel> Create(FolderInfo folder, iStarDoorInfo door, iStarControllerInfo controller, iStarInputInfo input, ReaderPeripheralTypes type)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which supplies
            // property-change notification; constructing the class with new would not.
            var result = ViewModelSource.Create(() => new IstarInputViewModel(input));
            result.Folder = folder;
            result.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png"));
            result.Door = door;
            result.Controller = controller;
            // The peripheral kind becomes a plain string because it is later passed as the role
            // name when the door is linked to the new input.
            result.Type = GetPeripheralType(type);
            // Setting the properties above may mark the document dirty, so the flag is cleared
            // last to start the new document clean.
            result.IsDirty = false;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Rex maps to "Rex", Contact to "Contact", and every other kind, including future enum
        /// values, falls back to "Input".
        /// </summary>
        private static string GetPeripheralType(ReaderPeripheralTypes type)
        {
            if (type == ReaderPeripheralTypes.Rex)
            {
                return "Rex";
            }

            if (type == ReaderPeripheralTypes.Contact)
            {
                return "Contact";
            }

            return "Input";
        }

        /// <summary>
        /// Initializes the document. This method is called when the document’s view is visualized.
        /// If a view model doesn't require initialization, this method shouldn’t be overridden.
        /// </summary>
        /// <returns>
        /// An awaitable object used to control the asynchronous execution.
        /// </returns>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem());
            }
            catch (Exception ex)
            {
                // A failed load shows the error and closes the document, so no editor stays open
                // over an item that was never loaded.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarInputViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.Close();
            }
        }

        /// <summary>
        /// transfer of change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">argument list</param>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.CommonName))
            {
                // An empty or whitespace-only name shows the "new input" caption instead of a
                // blank tab title.
                this.Caption = !string.IsNullOrWhiteSpace(this.CommonName) ? this.CommonName : Resources.New_Input;
            }

            base.OnPropertyChanged(sender, e);
        }

        /// <summary>
        /// method for done save
        /// </summary>
        /// <returns>A <see cref="Task"/> instance.</returns>
        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Setting this before the HasErrors check is what turns the display-name rule on;
                // if it were set afterwards, an empty name would not block the save.
                this.IsSubmitting = true;

                if (!this.HasErrors)
                {
                    // An empty Href marks an item that has never been saved on the server, so it
                    // is created rather than updated.
                    if (string.IsNullOrEmpty(this.Href))
                    {
                        // Without both a door and a controller, nothing is sent to the server, yet
                        // the dirty flag is still cleared and a refresh is still broadcast.
                        if (this.Door != null && this.Controller != null)
                        {
                            var contract = await GlobalContext.Client.AddInputAsync(this.Folder, this.Item);
                            // The server's copy replaces the local item, so the links below use
                            // the key assigned on creation.
                            this.Item = (iStarInputInfo)contract;
                            // Links are made in both directions: door to input under the
                            // peripheral role, then input to door and input to controller.
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Door, this.Item, this.Type, true, null);
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Door, "Door", true, null);
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Controller, "Controller", true, null);
                        }
                    }
                    else if (this.IsDirty)
                    {
                        // An existing item is sent to the server only when it was edited; an
                        // unchanged item skips the call but still broadcasts the refresh.
                        await GlobalContext.Client.UpdateInputAsync(this.Item);
                    }

                    this.IsDirty = false;
                    // Door views in the same folder are told to reload, since adding or renaming a
                    // point changes what they list.
                    Messenger.Default.Send(
                        new RefreshRequired
                        {
                            FolderKey = this.Folder.Key,
                            ForType = typeof(iStarDoorInfo),
                            ItemKey = this.Item.Key,
                            CommonName = this.Item.CommonName
                        });
                }
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown; IsSubmitting stays true, so the name check
                // remains active afterwards.
                GlobalContext.DisplayError(nameof(IstarInputViewModel), nameof(this.Saving), ex);
            }
        }

        /// <summary>
        /// Gets or sets IsSubmitting
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => this.isSubmitting;

            set
            {
                this.isSubmitting = value;
                this.RaisePropertyChanged(() => this.IsSubmitting);
                // CommonName is raised as well so that bindings query GetErrors again and show the
                // name error as soon as submission starts.
                this.RaisePropertyChanged(() => this.CommonName);
            }
        }

        /// <summary>
        /// GetErrors
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <returns>A <see cref="IEnumerable"/> instance.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for errors on the whole object; both cases report the
            // missing display name, but only once a save has been attempted.
            if ((propertyName == null || propertyName == nameof(this.CommonName)) && this.IsSubmitting && string.IsNullOrEmpty(this.CommonName))
            {
                return new string[] { Resources.Please_enter_a_display_name };
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether HasErrors
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool HasErrors => this.GetErrors(null) != null;

        /// <summary>
        /// occur when Error changed
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// ErrorsChanged is not raised by any shown code; bindings learn of new errors through the
        /// CommonName change notification instead.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
