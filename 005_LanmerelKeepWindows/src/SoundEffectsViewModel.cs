/*
 * Manages a folder's list of WAV sound effects in a docked panel: it loads them from the server,
 * lets the user add, rename, play and remove them, and writes changes back on save. Playback
 * requests pass through an action block that runs one at a time, and each new play tears down the
 * previous output device, reader and stream. Saving replays the recorded change trackers against
 * the server client, uploading audio bytes as images attached to each generic item.
 * SoundEffectItemViewModel wraps one item, holds its audio bytes and reports a missing name only
 * while a save is being submitted.
 */
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.SoundOut;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Media.Imaging;
using DataErrorsChangedEventArgs = System.ComponentModel.DataErrorsChangedEventArgs;

namespace Lanmerel.Keep.Windows
{
    public class SoundEffectsViewModel : DocumentViewModel<BaseInfo>
    {
        /// <summary>
        /// Folder must be set before this is read; Create assigns it right after construction.
        /// </summary>
        public override string Key => "SoundEffectsViewModel" + Folder.Key;

        private IWaveSource SoundSource { get; set; }

        private ISoundOut SoundOut { get; set; }

        private MemoryStream MemoryStream { get; set; }

        /// <summary>
        /// Limited to one request at a time, so a second play waits until the first has replaced
        /// the player.
        /// </summary>
        private ActionBlock<SoundEffectItemViewModel> PlaySoundEffectActionBlock { get; }

        public virtual ObservableCollection<SoundEffectItemViewModel> SoundEffects { get; set; } = new ObservableCollection<SoundEffectItemViewModel>();

        public SoundEffectsViewModel() : base(null)
        {
            PlaySoundEffectActionBlock = new ActionBlock<SoundEffectItemViewModel>(async (m) =>
            {
                await this.PlaySoundEffect(m);
            }, new ExecutionDataflowBlockOptions() { MaxDegreeOfParallelism = 1 });

            DevExpress.Mvvm.Messenger.Default.Register<RefreshRequired>(this, (x) =>
            {
                if (x.ItemKey != null && x.CommonName != null)
                {
                    IsRefreshing = true;
                    // Renames every loaded item whose key matches the message, copying the matches
                    // first with ToList.
                    foreach (SoundEffectItemViewModel soundEffect in SoundEffects.Where(y => y.Key == x.ItemKey).ToList())
                    {
                        soundEffect.CommonName = x.CommonName;
                    }
                    IsRefreshing = false;
                }
            });
        }

        public static Task<SoundEffectsViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource builds the DevExpress POCO proxy so the virtual properties raise
            // change notifications; the panel then goes to the right-hand host instead of the
            // default left one.
            var viewModel = ViewModelSource.Create(() => new SoundEffectsViewModel())
                .Set(t => t.Caption, Resources.Sound_Effects)
                .Set(t => t.CaptionImage, new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/sound.png")));

            viewModel.Folder = folder;
            viewModel.TargetName = PanelRightHostKey;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadSoundEffects();
                // The handler is attached only after LoadSoundEffects has replaced SoundEffects
                // with a new collection, so it watches the loaded instance rather than the initial
                // empty one.
                this.AddCollectionChangedEventHandler(SoundEffects);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "SoundEffectsViewModel", "Initialize"),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        private async Task LoadSoundEffects()
        {
            try
            {
                var response = await GlobalContext.Client.GetGenericsAsync(Folder, "SoundEffect");
                SoundEffects = new ObservableCollection<SoundEffectItemViewModel>(response.Select(x => { return SoundEffectItemViewModel.Create(x); }));
            }
            catch (Exception ex)
            {
                // Before initialization the error goes up to Initialize, which shows it and closes
                // the panel; afterwards it is only passed to the exception handler.
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, "EditFloorplanViewModel", "LoadSoundEffects");
            }
        }

        public void AddSoundEffect()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Sound Effect (*.wav)|*.wav;";

                var result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    // A new item starts with an empty JSON object as its values; it gets its type
                    // name and server identity only when Saving inserts it.
                    var soundEffect = SoundEffectItemViewModel.Create(new GenericInfo(){ Values = "{}" });
                    soundEffect.Data = File.ReadAllBytes(openFileDialog.FileName);
                    // The whole file is read before this check; anything of 16,777,216 bytes (16
                    // MiB) or more is rejected with a warning, so a 20 MB file never enters the
                    // list.
                    if (soundEffect.Data.Length < 16777216)
                    {
                        SoundEffects.Add(soundEffect);
                    }
                    else
                    {
                        DXMessageBox.Show(Resources.Sound_Effects_Cannot_Exceed, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, "SoundEffectsViewModel", "AddSoundEffect");
            }
        }

        public async void SendSoundToActionBlock(SoundEffectItemViewModel soundEffect)
        {
            // Queues the request and returns; the action block calls PlaySoundEffect for each item
            // in arrival order.
            await PlaySoundEffectActionBlock.SendAsync(soundEffect);
        }

        public async Task PlaySoundEffect(SoundEffectItemViewModel soundEffect)
        {
            try
            {
                // Audio of items loaded from the server is downloaded on first play and kept in
                // Data, so later plays skip the request.
                if (soundEffect.Data == null)
                {
                    soundEffect.Data = (await GlobalContext.Client.GetImageByCategoryAsync(soundEffect.Item, "SoundEffect")).Image;
                }

                // The previous player is stopped and disposed before a new one is built, so
                // starting a sound cuts off any sound still playing.
                DisposeSoundPlayer();

                MemoryStream = new MemoryStream(soundEffect.Data);
                
                // WASAPI output is used where the platform supports it, otherwise DirectSound.
                if (WasapiOut.IsSupportedOnCurrentPlatform)
                    SoundOut = new WasapiOut();
                else
                    SoundOut = new DirectSoundOut();

                // The bytes are read as a WAV file; any failure here or earlier, such as a
                // download error or non-WAV data, is swallowed and nothing plays.
                SoundSource = new WaveFileReader(MemoryStream);

                SoundOut.Initialize(SoundSource);
                SoundOut.Play();
            }
            catch
            {
            }
        }

        public void DeleteSoundEffect(SoundEffectItemViewModel soundEffect)
        {
            this.SoundEffects.Remove(soundEffect);
        }

        public override async Task Saving()
        {
            try
            {
                // Setting this first makes changed items report an empty name as an error, so the
                // HasErrors check below blocks the whole save.
                IsSubmitting = true;

                if (!SoundEffects.Any(x => x.HasErrors))
                {
                    // The loop runs over a copy because each applied tracker is removed from
                    // ChangeTrackers inside it.
                    foreach (ChangeTracker changeTracker in ChangeTrackers.ToList())
                    {
                        if (changeTracker.ChangeType == ChangeType.Insert)
                        {
                            var soundEffect = (SoundEffectItemViewModel)changeTracker.KeepObject;
                            soundEffect.Item.TypeName = "SoundEffect";

                            (changeTracker.KeepObject as SoundEffectItemViewModel).Item =
                                await GlobalContext.Client.AddGenericAsync(Folder, soundEffect.Item);

                            // The audio is attached as an image in the SoundEffect category to the
                            // item returned by AddGenericAsync, which has replaced the local Item.
                            await GlobalContext.Client.AddImageToObjectAsync((changeTracker.KeepObject as SoundEffectItemViewModel).Item,
                                new ImageInfo()
                                {
                                    CommonName = "SoundEffect",
                                    Category = "SoundEffect",
                                    Image = soundEffect.Data
                                });
                        }
                        else if (changeTracker.ChangeType == ChangeType.Update)
                        {
                            var soundEffect = (SoundEffectItemViewModel)changeTracker.KeepObject;

                            // Only the item's values are sent for updates; no audio is uploaded
                            // here.
                            await GlobalContext.Client.UpdateGenericAsync(soundEffect.Item);
                        }
                        else if (changeTracker.ChangeType == ChangeType.Delete)
                        {
                            var soundEffect = (SoundEffectItemViewModel)changeTracker.KeepObject;

                            // The attached audio is looked up and deleted before the item itself.
                            var image = await GlobalContext.Client.GetImageByCategoryAsync(soundEffect.Item, "SoundEffect");
                            await GlobalContext.Client.DeleteImageAsync(image);
                            await GlobalContext.Client.DeleteGenericAsync(soundEffect.Item);
                        }

                        ChangeTrackers.Remove(changeTracker);
                    }

                    // Each tracker is removed once applied. If a call throws, only the trackers not
                    // yet applied remain.
                    ChangeTrackers.Clear();
                    IsDirty = false;
                    // Other views showing SoundEffect generics of this folder are told to reload.
                    DevExpress.Mvvm.Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "SoundEffect" });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AlarmPriorityDefaultsViewModel", "Saving"),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private bool isSubmitting;
        public bool IsSubmitting { get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);

                // Only items referenced by change trackers get the flag, and setting it makes each
                // re-announce CommonName so its validation is shown or cleared.
                foreach (SoundEffectItemViewModel soundEffect in ChangeTrackers.Select(x => x.KeepObject).OfType<SoundEffectItemViewModel>().ToList())
                {
                    soundEffect.IsSubmitting = value;
                }
            }
        }

        private void DisposeSoundPlayer()
        {
            if (SoundOut != null)
            {
                // Output is stopped and disposed before its source and the underlying memory
                // stream.
                SoundOut.Stop();
                SoundOut.Dispose();
            }
            if (SoundSource != null)
                SoundSource.Dispose();

            if (MemoryStream != null)
            {
                MemoryStream.Dispose();
            }
        }

        public override void Close()
        {
            // Playback is stopped before the base close unregisters messages and announces the
            // panel closed.
            DisposeSoundPlayer();
            base.Close();
        }
    }

    public class SoundEffectItemViewModel : BaseViewModel<GenericInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting = false;

        public override string CommonName
        {
            get => this.GetItemProperty(() => CommonName);
            set
            {
                this.SetItemProperty(() => CommonName, value);
            }
        }

        /// <summary>
        /// Raw WAV bytes; null for items loaded from the server until they are first played.
        /// </summary>
        public byte[] Data { get; set; }

        public virtual bool IsPlaying { get; set; }

        protected SoundEffectItemViewModel(GenericInfo soundEffect)
            : base(soundEffect)
        {
        }

        public static SoundEffectItemViewModel Create(GenericInfo soundEffect)
        {
            // The constructor is protected, so items are made only through this POCO factory.
            return ViewModelSource.Create(() => new SoundEffectItemViewModel(soundEffect));
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising CommonName makes bindings query GetErrors again, so the name error
                // appears or clears when submitting starts or stops.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for all errors, which HasErrors uses; while submitting with an
            // empty name this returns one message, otherwise null.
            if (propertyName == null || propertyName == "CommonName")
            {
                if(IsSubmitting && string.IsNullOrEmpty(this.CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
