/*
 * A document view model for a single server entry that edits its type, URL and username and
 * manages the list of cameras connected to it. Initialize loads the server item and its connected
 * cameras concurrently. It then watches the camera collection for changes. Cameras can be added by
 * hand or imported from a "CompleteView (Salient)" server's camera list. Saving writes the server
 * first, then replays camera add and delete change trackers against the client API. Validation is
 * deferred: an empty display name is reported only once IsSubmitting has been set by a save
 * attempt.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using System.Net.Http;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Collections;
using RootObject = Lanmerel.Keep.Windows.ImportSalientCameraModel.RootObject;

namespace Lanmerel.Keep.Windows
{
    public class ServerViewModel : GenericDocumentViewModel<GenericInfo, ServerModel>, INotifyDataErrorInfo
    {
        #region Properties

        // Server Properties

        public string Type { get { return GetGenericProperty(() => Type); } set { SetGenericProperty(() => Type, value); } }

        public string Url { get { return GetGenericProperty(() => Url); } set { SetGenericProperty(() => Url, value); } }

        public string Username { get { return GetGenericProperty(() => Username); } set { SetGenericProperty(() => Username, value); } }

        /// <summary>
        /// Unlike Type, Url and Username, the password is a plain virtual property and is not
        /// routed through the generic property accessors, so Saving does not write it through Item.
        /// </summary>
        public virtual string Password { get; set; }


        // Camera Properties
        public virtual ObservableCollection<CameraItemViewModel> Cameras { get; set; } = new ObservableCollection<CameraItemViewModel>();


        #endregion


        #region Constructor

        /// <summary>
        /// Protected so instances are built through ViewModelSource in Create, which generates the
        /// POCO subclass.
        /// </summary>
        protected ServerViewModel(GenericInfo item) : base(item) { }

        #endregion


        #region Static Factory Interfacing

        /// <summary>
        /// Construction is synchronous and the finished view model is wrapped with Task.FromResult.
        /// A null type keeps whatever Type the item already carries.
        /// </summary>
        public static Task<ServerViewModel> Create(FolderInfo folder, GenericInfo server, string type)
        {
            var viewModel = ViewModelSource.Create(() => new ServerViewModel(server));
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Server;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Data/ServerMode_16x16.png");
            viewModel.Folder = folder;
            if (type != null) { viewModel.Type = type; }
            return Task.FromResult(viewModel);
        }

        #endregion


        #region Overrides

        protected override async Task Initialize()
        {
            try
            {
                // LoadCameras replaces the Cameras collection, so the change handler is attached
                // only after both loads finish; attaching earlier would watch the discarded
                // collection.
                await Task.WhenAll(LoadItem(), LoadCameras());
                this.AddCollectionChangedEventHandler(Cameras);
                // Loading sets properties, so the dirty flag is reset so a freshly opened server
                // does not count as unsaved.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServerViewModel), nameof(Initialize)),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);

                // A failed load closes the document rather than leaving a half-populated editor
                // open.
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                // Blank or whitespace names fall back to the New_Server caption, matching what
                // Create shows for a null name.
                Caption = string.IsNullOrWhiteSpace(CommonName) ? Resources.New_Server : CommonName;
            }
        }

        #endregion


        #region Child View ViewModels methods


        public async Task LoadCameras()
        {
            
            try
            {
                
                // A null key means the server has not been saved yet, so there is nothing
                // connected to fetch and the empty collection stays.
                if (Item.Key is not null)
                {
                    var cameras = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    Cameras = new ObservableCollection<CameraItemViewModel>(cameras.OfType<CameraInfo>().Select(x => new CameraItemViewModel(x)));
                }
                    
            }
            catch (Exception ex)
            {
                // During initialization the error is rethrown so Initialize can show it and close;
                // after that it is only passed to HandleException.
                if (!IsInitialized) { throw; }

                GlobalContext.HandleException(ex, nameof(ServerViewModel), nameof(LoadCameras));
            }
        }

        public void ImportCameras()
        {
            // The type must match this exact string; any other server type leaves the list
            // unchanged.
            if(Type == "CompleteView (Salient)"){
                ImportSalientCameras(Url,Username,Password);
            }
        }

        public void DeleteCamera(CameraItemViewModel camera)
        {
            Cameras.Remove(camera);
        }

        /// <summary>
        /// Runs synchronously by blocking on .Result. Cameras from every server in the response are
        /// flattened into one list, and each becomes a new camera view model carrying only its
        /// name.
        /// </summary>
        public void ImportSalientCameras(string url,string username, string password)
        {
            try
            {
                var handler = new HttpClientHandler()
                {
                    Credentials = new NetworkCredential(username, password),

                };
                HttpClient client = new HttpClient(handler);
                client.BaseAddress = new Uri(url);
                var response = client.GetAsync("cameras?accept=application/json").Result;
                response.EnsureSuccessStatusCode();
                var converted = JsonConvert.DeserializeObject<RootObject>(response.Content.ReadAsStringAsync().Result);
                foreach (var c in converted.servers.SelectMany(x => x.cameras))
                {
                    Cameras.Add(new CameraItemViewModel(null) { CommonName = c.name });
                }

            }
            catch (HttpRequestException)
            {
                // Any HttpRequestException, including a non-success status raised by
                // EnsureSuccessStatusCode, is reported with the credentials message.
                DXMessageBox.Show(Resources.The_username_or_password_is_incorrect);
            }
            catch (Exception e)
            {
                // Other failures, such as a malformed address passed to new Uri, show the
                // exception text with "URI" reworded as "URL".
                DXMessageBox.Show(e.Message.Replace("URI","URL"));
            }
        }

        #endregion

        #region Saving and Deleting


        public override async Task Saving()
        {
            try
            {
                // Setting this first lets GetErrors report an empty display name, so HasErrors
                // blocks the whole save.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        if (string.IsNullOrEmpty(Href))
                        {
                            Item.TypeName = "Server";

                            // The returned item replaces Item so its new key is available for the
                            // refresh message and the camera assignments below.
                            Item = await GlobalContext.Client.AddGenericAsync(Folder, Item);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateGenericAsync(Item);
                        }
                    }
                    IsDirty = false;

                    // The refresh message is sent even when nothing was dirty, so the folder view
                    // is updated after any save that passes validation.
                    var message = new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "Server", ItemKey = Item.Key, CommonName = Item.CommonName };
                    Messenger.Default.Send(message);

                    // The loop walks a ToList copy so each tracker can be removed from
                    // ChangeTrackers inside it. If an await throws, the trackers already handled
                    // are gone and will not be replayed on the next save.
                    foreach (ChangeTracker tracker in ChangeTrackers.ToList())
                    {
                        if (tracker.KeepObject as CameraItemViewModel is not null)
                        {
                            if (tracker.ChangeType == ChangeType.Add)
                            {
                                var camera = (CameraItemViewModel)tracker.KeepObject;
                                // The camera is created in the server's folder first, and its
                                // returned item is stored back on the view model before it is
                                // linked to the server.
                                var cameraInfo = await GlobalContext.Client.AddCameraAsync(Folder, ((CameraItemViewModel)tracker.KeepObject).Item);
                                camera.Item = cameraInfo;
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, ((CameraItemViewModel)tracker.KeepObject).Item, "Camera");
                            }
                            else if (tracker.ChangeType == ChangeType.Delete)
                            {
                                // The camera is deleted before its connection to the server is
                                // removed.
                                await GlobalContext.Client.DeleteCameratAsync(((CameraItemViewModel)tracker.KeepObject).Item);
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, ((CameraItemViewModel)tracker.KeepObject).Item, "Camera");
                            }
                        }

                        ChangeTrackers.Remove(tracker);
                    }
                    ChangeTrackers.Clear();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServerViewModel), nameof(Saving)),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);

            }
        }

        public override void Delete(Action action)
        {
            // The caller's action is replaced by this delete routine, and the routine is what the
            // base receives. Errors are caught inside because the async lambda runs as an Action.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteGenericAsync(Item);

                    var message = new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "Server", ItemKey = Item.Key };
                    Messenger.Default.Send(message);

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServerViewModel), nameof(Delete)),
                        Resources.Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        #endregion

        #region IDataErrorInfo

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting { get => isSubmitting; set { isSubmitting = value; RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => CommonName); } }

        bool isSubmitting = false;


        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for entity-level errors; HasErrors uses this to check the
            // display name.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {

                    return new string[] { Resources.Please_enter_a_display_name };
                }

            }
   
            // Null, not an empty sequence, signals no errors, which HasErrors relies on.
            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public new event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

    }
}
