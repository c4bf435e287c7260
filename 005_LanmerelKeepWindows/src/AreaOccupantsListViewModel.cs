/*
 * Lists the people currently inside one local area, or inside several areas at once, and can
 * refresh that list on a timer. Create fixes the area or areas, the caption and the key, and
 * Initialize loads the list and sets the default update frequency of 5. LoadData rebuilds the
 * whole collection on every refresh. SetRealTime prepares or stops a one-second timer, StartStop
 * starts or stops it according to Started, and the tick handler counts Countdown down and reloads
 * at zero.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    public class AreaOccupantsListViewModel : ListViewModel<AreaOccupantsListItemViewModel>
    {
        /// <summary>
        /// The single area shown; in a multi-area view it still supplies the key and the report
        /// title, while Areas drives loading.
        /// </summary>
        public LocalAreaInfo AreaInfo;

        public override string Key { get; set; }
        public virtual bool RealTime { get; set; }
        public virtual bool Started { get; set; }
        public virtual bool Error { get; set; }
        public virtual LocalAreaInfo[] Areas { get; set; }
        public virtual bool IsMultiAreaView { get; set; }
        public virtual bool DisplayCountdown => RealTime && Started;
        public virtual int UpdateFrequency { get; set; }
        public virtual int Countdown { get; set; }
        public DispatcherTimer Dispatcher { get; set; }
        public virtual string StartStopValue { get; set; } = Properties.Resources.Start;
        public virtual ImageSource StartStopIcon { get; set; }
        /// <summary>
        /// Set while a timer-triggered refresh is awaited so that ticks arriving in the meantime
        /// are skipped instead of starting overlapping loads.
        /// </summary>
        private bool tickRefreshing;

        public AreaOccupantsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AreaOccupantsListItemViewModel))
                {
                    await LoadData();
                }
            });
        }

        public static Task<AreaOccupantsListViewModel> Create(FolderInfo folder, LocalAreaInfo area,
            LocalAreaInfo[] areas = null)
        {
            // Three areas, for example, give the caption "3 Areas". The key joins the type name
            // with the folder and area keys, so folder F and area A give
            // "AreaOccupantsListViewModelFA". The area argument must be non-null even when areas
            // is passed.
            var ViewModel = ViewModelSource.Create(() => new AreaOccupantsListViewModel
            {
                Caption = areas == null ? area.CommonName : $"{areas.Length} Areas",
                AreaInfo = area,
                Areas = areas,
                IsMultiAreaView = areas != null,
                Key = nameof(AreaOccupantsListViewModel) + folder.Key + area.Key,
                CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/AreaOccupant.png")),
            });

            ViewModel.Folder = folder;

            return Task.FromResult(ViewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
                StartStopIcon = DXImageHelper.GetImageSource("/Images/Arrows/Play_16x16.png");
                // 5 is the smallest frequency the view does not flag as Error.
                UpdateFrequency = 5;
                RaisePropertyChanged(() => UpdateFrequency);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "UsersListViewModel", "Initialize"),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // The collection is emptied before any request, so it stays empty while loading.
                // If a later request fails, it keeps only the rows from areas already fetched.
                ItemsCollection.Clear();
                if (Areas == null)
                {
                    var infos = await GlobalContext.Client.GetPeopleInLocalAreaAsync(AreaInfo);
                    ItemsCollection.AddRange(infos.Select(x => new AreaOccupantsListItemViewModel(x, AreaInfo.CommonName)));
                }
                else
                {
                    // Areas are queried one after another and their occupants appended, each row
                    // tagged with its own area's name.
                    foreach (var area in Areas)
                    {
                        var items = await GlobalContext.Client.GetPeopleInLocalAreaAsync(area);
                        ItemsCollection.AddRange(items.Select(x => new AreaOccupantsListItemViewModel(x, area.CommonName)));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "UsersListViewModel", "LoadData");
            }
        }

        public async Task Refresh()
        {
            await LoadData();
        }

        public void SetRealTime()
        {
            // Turning real time on only creates the timer and arms Countdown; the timer does not
            // start until StartStop runs with Started true.
            if (RealTime)
            {
                Dispatcher = new System.Windows.Threading.DispatcherTimer();
                Dispatcher.Interval = new TimeSpan(0, 0, 1);
                Countdown = UpdateFrequency;
                Dispatcher.Tick += new EventHandler(TickEventHandler);
            }
            else
            {
                Dispatcher.Stop();
                Started = false;
                RaisePropertyChanged(() => DisplayCountdown);
                StartStopIcon = DXImageHelper.GetImageSource("/Images/Arrows/Play_16x16.png");
                StartStopValue = Properties.Resources.Start;
            }
        }

        public void StartStop()
        {
            // Started is read as the state already requested. True shows the Stop icon and caption
            // and creates a new running timer; false stops the current timer and hides the
            // countdown.
            StartStopIcon = Started ? DXImageHelper.GetImageSource("/Images/Arrows/Stop_16x16.png") : DXImageHelper.GetImageSource("/Images/Arrows/Play_16x16.png");
            StartStopValue = Started ? Properties.Resources.Stop : Properties.Resources.Start;

            if (!Started)
            {
                Dispatcher.Stop();
                RaisePropertyChanged(() => DisplayCountdown);
                return;
            }

            Dispatcher = new System.Windows.Threading.DispatcherTimer();
            Dispatcher.Interval = new TimeSpan(0, 0, 1);
            Countdown = UpdateFrequency;
            Dispatcher.Tick += new EventHandler(TickEventHandler);
            RaisePropertyChanged(() => DisplayCountdown);
            Dispatcher.Start();
        }

        /// <summary>
        /// Runs once a second. With UpdateFrequency 5, Countdown goes 5, 4, 3, 2, 1, 0 over five
        /// ticks, and the sixth tick reloads and resets it to 5, so a refresh comes about every six
        /// seconds.
        /// </summary>
        private async void TickEventHandler(object sender, EventArgs e)
        {
            if (tickRefreshing)
            {
                return;
            }

            if (Countdown == 0)
            {
                tickRefreshing = true;
                try
                {
                    await Refresh();
                }
                finally
                {
                    tickRefreshing = false;
                }
                // Countdown stays at 0 during the reload and restarts only after it finishes.
                Countdown = UpdateFrequency;
            }
            else
            {
                Countdown--;
            }
        }

        public override void Close()
        {
            if (Dispatcher != null)
            {
                // A new delegate removes the attached handler because delegates compare equal by
                // target and method.
                Dispatcher.Tick -= new EventHandler(TickEventHandler);
            }

            base.Close();
        }
    }
}
