/*
 * Code-behind for a dialog window that shows camera video either in a single container or in tiled
 * 2x2, 1x5 and 3x3 panels of Borders. It keeps a reference to the view model from the DataContext,
 * and that view model's AssignedCameras change notification drives placement: each entry's plugin
 * is shown in the Border for the current template, either directly or through a WindowsFormsHost.
 * Plugin mouse-up events update the selected camera, while Loaded and SizeChanged size the
 * container and tiles from the window size. Closing releases the view model's subscriptions, stops
 * its playback timer, disposes plugins and clears GlobalContext.VideoPlayer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Bars;

namespace Lanmerel.Keep.Windows
{
    public partial class VideoPlayerView : DialogWindow
    {
        /// <summary>
        /// The handlers are attached before the window is shown, so the first Loaded, DataContext
        /// change and resize all reach this code.
        /// </summary>
        public VideoPlayerView()
        {
            // Must run before the Slider handler below, because Slider is a named XAML element
            // that only exists once InitializeComponent has built the tree.
            InitializeComponent();
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
            Closed += OnClosed;
            SizeChanged += OnSizeChanged;

            // Slider
            Slider.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(
                (s, e) =>
                {
                    // Registered with handledEventsToo so it fires even when the Slider marks the
                    // press handled; the press is left unhandled so the thumb and track still work,
                    // and pausing first keeps the timer from moving the value while the user drags.
                    VideoPlayerViewModel.Pause();
                    // A press on the slider also clears the finished flag, alongside the pause
                    // above.
                    VideoPlayerViewModel.IsPlaybackFinished = false;
                }), true);
        }

        /// <summary>
        /// Holds the view model taken from the last non-null DataContext and is shared by every
        /// handler here; it stays null until a DataContext is set, and OnClosed relies on it being
        /// set.
        /// </summary>
        private VideoPlayerViewModel VideoPlayerViewModel { get; set; }

        /// <summary>
        /// Sizing runs only after the view model's Loaded task completes. This handler casts
        /// DataContext itself, so DataContext must already be a VideoPlayerViewModel when the
        /// window loads.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Load Data
            await ((VideoPlayerViewModel)DataContext).Loaded();

            // Size Handling
            VideoPlayerContainer.Width = Width - 16;
            // The container gets the window size less 16 in width and 166 in height. For example,
            // a 1016x766 window gives a 1000x600 container.
            VideoPlayerContainer.Height = Height - 166;

            // Layouts
            foreach (Border child in _2x2.Children)
            {
                // Each 2x2 tile is half the container, so 1000x600 gives 500x300 tiles.
                child.Width = (Width - 16) / 2;
                child.Height = (Height - 166) / 2;
            }

            foreach (Border child in _1x5.Children)
            {
                // The first child of the 1x5 panel is the large tile at two thirds of the
                // container (1000x600 gives about 666.7x400), and every other child gets one third
                // (about 333.3x200).
                if (_1x5.Children.IndexOf(child) == 0)
                {
                    child.Width = (Width - 16) / 1.5;
                    child.Height = (Height - 166) / 1.5;
                }
                else
                {
                    child.Width = (Width - 16) / 3;
                    child.Height = (Height - 166) / 3;
                }
            }

            foreach (Border child in _3x3.Children)
            {
                // 3x3 tiles are one third of the container in each direction, about 333.3x200 for
                // a 1000x600 container.
                child.Width = (Width - 16) / 3;
                child.Height = (Height - 166) / 3;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext keeps the last view model, which OnClosed releases.
            if (DataContext == null)
                return;
            if (VideoPlayerViewModel != null)
                VideoPlayerViewModel.PropertyChanged -= PropertyChanged;
            VideoPlayerViewModel = (VideoPlayerViewModel)DataContext;
            // The subscription moves with the DataContext, so an old view model no longer drives
            // this window's tiles.
            VideoPlayerViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to AssignedCameras redraws the players; every other property change on
            // the view model is ignored here.
            if (e.PropertyName == nameof(VideoPlayerViewModel.AssignedCameras))
            {
                // Running position used only to place a null entry; each tiled branch increments
                // it once per entry.
                var index = 0;
                foreach (var item in VideoPlayerViewModel.AssignedCameras)
                {
                    // The 1x1 template sends every entry to the same VideoPlayerContainer rather
                    // than to a tile.
                    if (VideoPlayerViewModel.Template == TemplateType._1x1)
                    {
                        if (item?.VideoPlayerPlugin is not null)
                        {
                            // Dorvevia has its own video player plugin that needs to be passed a WPF element (not a WinForms host).
                            if (item.VideoPlayerPlugin.PluginType is PluginType.Dorvevia)
                            {
                                // The Dorvevia plugin is handed the Border itself and places its
                                // own content in it; the other plugins draw WinForms controls and
                                // need a WindowsFormsHost set as the Border's child first.
                                item.VideoPlayerPlugin.ShowVideoPlayer(VideoPlayerContainer);
                            }
                            else
                            {
                                // A new host is created for each placement, and assigning it as
                                // Child replaces whatever the Border held before.
                                var content = new WindowsFormsHost();
                                VideoPlayerContainer.Child = content;
                                item.VideoPlayerPlugin.ShowVideoPlayer(content);
                            }                            
                        }
                        else if (item is not null)
                        {
                            // As in the tiled layouts, a null slot is skipped here, since
                            // item.PluginId can only be read on a non-null item.
                            VideoPlayerContainer.Child = GlobalContext.AddNullText(14, item.PluginId);
                        }
                    }
                    else if (VideoPlayerViewModel.Template == TemplateType._2x2)
                    {
                        // A non-null entry goes to the tile at its first position in the list
                        // (IndexOf), and a null entry goes to the running index. For example, [A,
                        // null, B] puts A in tile 0, leaves tile 1 untouched and puts B in tile 2.
                        // The list must not hold more entries than the panel has children, or the
                        // indexer throws.
                        var container = (Border)_2x2.Children[item is not null ? VideoPlayerViewModel.AssignedCameras.IndexOf(item) : index];
                        if (item?.VideoPlayerPlugin is not null)
                        {
                            // Dorvevia has its own video player plugin that needs to be passed a WPF element (not a WinForms host).
                            if (item.VideoPlayerPlugin.PluginType is PluginType.Dorvevia)
                            {
                                item.VideoPlayerPlugin.ShowVideoPlayer(container);
                            }
                            else
                            {
                                var content = new WindowsFormsHost();
                                container.Child = content;
                                item.VideoPlayerPlugin.ShowVideoPlayer(content);
                            }
                        }
                        else if (item is not null)
                        {
                            container.Child = GlobalContext.AddNullText(14, item.PluginId);
                        }
                        index++;
                    }
                    else if (VideoPlayerViewModel.Template == TemplateType._1x5)
                    {
                        // Same placement rule as the 2x2 branch. Index 0 is the large tile sized
                        // in OnLoaded, so the first entry gets the big view.
                        var container = (Border)_1x5.Children[item is not null ? VideoPlayerViewModel.AssignedCameras.IndexOf(item) : index];
                        if (item?.VideoPlayerPlugin is not null)
                        {
                            // Dorvevia has its own video player plugin that needs to be passed a WPF element (not a WinForms host).
                            if (item.VideoPlayerPlugin.PluginType is PluginType.Dorvevia)
                            {
                                item.VideoPlayerPlugin.ShowVideoPlayer(container);
                            }
                            else
                            {
                                var content = new WindowsFormsHost();
                                container.Child = content;
                                item.VideoPlayerPlugin.ShowVideoPlayer(content);
                            }
                        }
                        else if (item is not null)
                        {
                            container.Child = GlobalContext.AddNullText(14, item.PluginId);
                        }
                        index++;
                    }
                    else if (VideoPlayerViewModel.Template == TemplateType._3x3)
                    {
                        // Same placement rule as the 2x2 branch, applied to the 3x3 panel.
                        var container = (Border)_3x3.Children[item is not null ? VideoPlayerViewModel.AssignedCameras.IndexOf(item) : index];
                        if (item?.VideoPlayerPlugin is not null)
                        {
                            // Dorvevia has its own video player plugin that needs to be passed a WPF element (not a WinForms host).
                            if (item.VideoPlayerPlugin.PluginType is PluginType.Dorvevia)
                            {
                                item.VideoPlayerPlugin.ShowVideoPlayer(container);
                            }
                            else
                            {
                                var content = new WindowsFormsHost();
                                container.Child = content;
                                item.VideoPlayerPlugin.ShowVideoPlayer(content);
                            }
                        }
                        else if (item is not null)
                        {
                            container.Child = GlobalContext.AddNullText(14, item.PluginId);
                        }
                        index++;
                    }

                    // Runs for every template, so a mouse-up in any player reaches
                    // VideoPlayerMouseUp.
                    if (item?.VideoPlayerPlugin is not null)
                    {
                        item.VideoPlayerPlugin.VideoPlayerMouseUp += VideoPlayerMouseUp;
                    }
                }
            }
        }

        private void VideoPlayerMouseUp(object sender, VideoPlayerMouseUpEventArgs e)
        {
            // Clears the selection only on entries that have a plugin; entries without one keep
            // their IsSelected value.
            foreach (var assignedItem in VideoPlayerViewModel.AssignedCameras.Where(x => x?.VideoPlayerPlugin is not null))
            {
                assignedItem.IsSelected = false;
            }

            // When the event carries no camera, the click leaves nothing selected, because the
            // loop above has already cleared the flags.
            if (e.SelectedCamera is not null)
            {
                // FirstOrDefault picks the first entry for the clicked camera, so a camera may
                // appear more than once in AssignedCameras.
                var selectedItem = VideoPlayerViewModel.AssignedCameras.FirstOrDefault(x => x?.Camera == e.SelectedCamera);
                // The SelectedCamera property and the entry's IsSelected flag are set together, so
                // the view model's selection and the tile's flag agree.
                if (selectedItem is not null)
                {
                    VideoPlayerViewModel.SelectedCamera = selectedItem;
                    VideoPlayerViewModel.SelectedCamera.IsSelected = true;
                }
            }

            // Walks this window's visual tree and closes any open DevExpress bar sub-item popup,
            // so a click inside a player also dismisses an open menu.
            foreach (var subItemLink in LayoutTreeHelper.GetVisualChildren(this).OfType<BarSubItemLinkControl>().Where(x => x.IsPopupOpen))
            {
                subItemLink.ClosePopup();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before Loaded, OnLoaded does the first sizing after the data has loaded, so resizes
            // that happen earlier are ignored.
            if (IsLoaded)
            {
                // Uses the same ratios as OnLoaded, with the margins shown in each branch.
                if (WindowState != WindowState.Maximized)
                {
                    // Size Handling
                    VideoPlayerContainer.Width = Width - 16;
                    VideoPlayerContainer.Height = Height - 166;

                    // Layouts
                    foreach (Border child in _2x2.Children)
                    {
                        child.Width = (Width - 16) / 2;
                        child.Height = (Height - 166) / 2;
                    }

                    foreach (Border child in _1x5.Children)
                    {
                        if (_1x5.Children.IndexOf(child) == 0)
                        {
                            child.Width = (Width - 16) / 1.5;
                            child.Height = (Height - 166) / 1.5;
                        }
                        else
                        {
                            child.Width = (Width - 16) / 3;
                            child.Height = (Height - 166) / 3;
                        }
                    }

                    foreach (Border child in _3x3.Children)
                    {
                        child.Width = (Width - 16) / 3;
                        child.Height = (Height - 166) / 3;
                    }
                }
                else
                {
                    // Size Handling
                    VideoPlayerContainer.Width = Width - 32;
                    VideoPlayerContainer.Height = Height - 182;

                    // Layouts
                    foreach (Border child in _2x2.Children)
                    {
                        child.Width = (Width - 32) / 2;
                        child.Height = (Height - 182) / 2;
                    }

                    foreach (Border child in _1x5.Children)
                    {
                        if (_1x5.Children.IndexOf(child) == 0)
                        {
                            child.Width = (Width - 32) / 1.5;
                            child.Height = (Height - 182) / 1.5;
                        }
                        else
                        {
                            child.Width = (Width - 32) / 3;
                            child.Height = (Height - 182) / 3;
                        }
                    }

                    foreach (Border child in _3x3.Children)
                    {
                        child.Width = (Width - 32) / 3;
                        child.Height = (Height - 182) / 3;
                    }
                }
            }
        }

        /// <summary>
        /// Requires the view model to have been captured in OnDataContextChanged, because every
        /// step below dereferences it.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            // Unsubscribe
            VideoPlayerViewModel.UnSubscribe();

            // Stop Playback
            VideoPlayerViewModel.PlaybackTimer.Stop();

            // Dispose
            if (VideoPlayerViewModel.AssignedCameras is not null)
            {
                // Only entries that have a plugin are disposed; null entries and entries without a
                // plugin are skipped.
                foreach (var item in VideoPlayerViewModel.AssignedCameras.Where(x => x?.VideoPlayerPlugin is not null))
                {
                    item.VideoPlayerPlugin.Dispose();
                }
            }

            // Global Video Player Dialog
            GlobalContext.VideoPlayer = null;
        }
    }
}
