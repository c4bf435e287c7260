/*
 * Base view model for dockable panels. It tracks whether the panel's view is loaded and whether
 * its one-time setup has run, and derives a loading indicator from the two. Loaded runs the
 * subclass's Initialize only once, and ShowLoading is re-announced whenever IsLoaded or
 * IsInitialized changes. The caption appends the folder name. Each panel listens for group refresh
 * messages until Close unregisters it and announces the closing through the messenger.
 */
using System.ComponentModel.DataAnnotations;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
	public abstract class PanelViewModel : ViewModel, IMVVMDockingProperties
    {
        protected const string PanelLeftHostKey = "PanelLeftHost";
        protected const string PanelRightHostKey = "PanelRightHost";
        protected const string DocumentHostKey = "DocumentHost";

		/// <summary>
		/// Subclasses override this for their one-time data loading; Loaded awaits it and marks the
		/// panel initialized afterwards.
		/// </summary>
		protected virtual Task Initialize() => Task.CompletedTask;

        [Display(AutoGenerateField = false)]
        public virtual bool IsInitialized { get; set; }

        /// <summary>
        /// Called through the DevExpress POCO convention when IsInitialized changes, so the loading
        /// indicator hides once setup ends.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public virtual void OnIsInitializedChanged()
        {
            RaisePropertyChanged(() => this.ShowLoading);
        }

        public System.Collections.ObjectModel.ObservableCollection<VerifytRightsResponse> OperationRights
        {
            get { return GlobalContext.OperationRights; }
        }

        [Display(AutoGenerateField = false)]
        public virtual async Task Loaded()
        {
            // IsLoaded is set before awaiting Initialize, so ShowLoading is true for the whole
            // first load; if Initialize throws, IsInitialized stays false and the next Loaded runs
            // it again.
            this.IsLoaded = true;

            if (!this.IsInitialized)
            {
                await this.Initialize();
                this.IsInitialized = true;
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual void Unloaded()
        {
            this.IsLoaded = false;
        }

        [Display(AutoGenerateField = false)]
        public virtual string Caption 
        {
            get
            {
                // Example: a stored caption of Sound Effects with folder Floor 1 gives Sound
                // Effects in Floor 1; with no folder it gives the stored caption followed by two
                // spaces.
                return this.GetProperty(() => Caption) + " " + (this.Folder != null ? "in" :
                    string.Empty) + " " + this.Folder?.CommonName;
            }
            set 
            {
                this.SetProperty(() => this.Caption, value);
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual bool ShowLoading
        {
            get { return this.IsLoaded && !IsInitialized; }
        }

        [Display(AutoGenerateField = false)]
        public ImageSource CaptionImage { get; set; }

        [Display(AutoGenerateField = false)]
        public virtual FolderInfo Folder { get; set; }

        [Display(AutoGenerateField = false)]
        public virtual bool IsClosed { get; set; }

        [Display(AutoGenerateField = false)]
        public virtual bool IsActive { get; set; }

        [Display(AutoGenerateField = false)]
        public void OnIsActiveChanged()
        {
            RaisePropertyChanged(() => ShowLoading);
        }

        [Display(AutoGenerateField = false)]
        public virtual bool IsLoaded { get; set; }

        [Display(AutoGenerateField = false)]
        public void OnIsLoadedChanged()
        {
            RaisePropertyChanged(() => ShowLoading);
        }

        [Display(AutoGenerateField = false)]
        public virtual string Key { get; set; }

        [Display(AutoGenerateField = false)]
        public string TargetName { get; set; }

        public CancellationTokenSource Token { get; set; } = new CancellationTokenSource();

        protected PanelViewModel()
        {
            TargetName = PanelLeftHostKey;

            // Group changes can alter permissions, so the shared rights and the key are
            // re-announced to bindings.
            Messenger.Default.Register<RefreshRequired>(this, x =>
            {
                if (x.ForType == typeof(GroupInfo))
                {
                    RaisePropertyChanged(() => this.OperationRights);
                    RaisePropertyChanged(() => Key);
                }
            });
        }

        [Display(AutoGenerateField = false)]
        public virtual void Save()
        {
        }

        [Display(AutoGenerateField = false)]
        public virtual void Close()
        {
            // Unregistering first stops this panel from handling further messages before listeners
            // of PanelClosed react to it.
            Messenger.Default.Unregister(this);
            Messenger.Default.Send(this, Lanmerel.Keep.Windows.Tokens.PanelClosed);
        }
    }
}
