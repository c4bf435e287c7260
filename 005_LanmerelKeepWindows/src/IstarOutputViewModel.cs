namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using System.Windows;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Lanmerel.Keep.Windows.Properties;

    /// <summary>
    /// IstarOutputViewModel class
    /// </summary>
    public class IstarOutputViewModel : DocumentViewModel<iStarOutputInfo>, INotifyDataErrorInfo
    {
        #region Fields

        private bool isSubmitting;

        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IstarOutputViewModel"/> class.
        /// </summary>
        /// <param name="item">item</param>
        public IstarOutputViewModel(iStarOutputInfo item)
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
        /// Called when create an instance of <see cref="IstarOutputViewModel"/>
        /// </summary>
        /// <param name="folder">folder of element</param>
        /// <param name="door">the given door</param>
        /// <param name="controller">the given controller</param>
        /// <param name="output">the object type component</param>
        /// <param name="type">source Type</param>
        /// <returns>A <see cref="Task"/> instance.</returns>
        public static Task<IstarOutputViewModel> Create(FolderInfo folder, iStarDoorInfo door, iStarControllerInfo controller, iStarOutputInfo output, ReaderPeripheralTypes type)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy needed for property-change
            // notification.
            var result = ViewModelSource.Create(() => new IstarOutputViewModel(output));
            result.Folder = folder;
            result.CaptionImage = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png");
            result.Door = door;
            result.Controller = controller;
            // Strike maps to "Strike" and every other kind maps to "Output"; the string becomes
            // the role name when the door is linked.
            result.Type = GetPeripheralType(type);
            // Cleared last, so the assignments above do not leave a new document marked as edited.
            result.IsDirty = false;
            return Task.FromResult(result);
        }

        private static string GetPeripheralType(ReaderPeripheralTypes type)
        {
            if (type == ReaderPeripheralTypes.Strike)
            {
                return "Strike";
            }

            return "Output";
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
                // A failed load reports the error and closes the document.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarOutputViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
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
                // A blank name falls back to the "new output" caption.
                this.Caption = !string.IsNullOrWhiteSpace(this.CommonName) ? this.CommonName : Resources.New_Output;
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
                // Must come before the HasErrors check, because the display-name rule is active
                // only while submitting.
                this.IsSubmitting = true;

                if (!this.HasErrors)
                {
                    // An empty Href means the output has not yet been created on the server.
                    if (string.IsNullOrEmpty(this.Href))
                    {
                        // If the door or controller is missing, no create call is made, but the
                        // document is still marked clean and a refresh is still sent.
                        if (this.Door != null && this.Controller != null)
                        {
                            var contract = await GlobalContext.Client.AddOutputAsync(this.Folder, this.Item);
                            // The returned server copy replaces the local item, so the links that
                            // follow use its assigned key.
                            this.Item = (iStarOutputInfo)contract;

                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Door, this.Item, this.Type, true, null);
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Door, "Door", true, null);
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Controller, "Controller", true, null);
                        }
                    }
                    else if (this.IsDirty)
                    {
                        // An update is sent only when the output was edited.
                        await GlobalContext.Client.UpdateOutputAsync(this.Item);
                    }

                    this.IsDirty = false;
                    // Door views in the folder reload so they show the new or renamed output.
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
                GlobalContext.DisplayError(nameof(IstarOutputViewModel), nameof(this.Saving), ex);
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
                // Raising CommonName makes bindings query GetErrors again once submitting has
                // begun.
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
            // The display-name error applies only after a save attempt, for the whole object or
            // for CommonName.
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

        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
