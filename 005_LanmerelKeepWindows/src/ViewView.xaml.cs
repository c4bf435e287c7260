using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
  /// <summary>
  ///	   Interaction logic for ViewView.xaml
  /// </summary>
  public partial class ViewView : UserControl
  {
    /// <summary>
    /// Set from DataContext whenever the context changes. Every handler below assumes it is not
    /// null.
    /// </summary>
    private ViewViewModel ViewViewModel { get; set; }

    /// <summary>
    /// Guards ViewDesignerLoaded so cameras are assigned to the cells only the first time the
    /// designer tab is loaded and selected.
    /// </summary>
    private bool IsViewDesignerLoaded { get; set; }

    /// <summary>
    ///   Plugins
    /// </summary>
    private Contracts.VideoPlayer.IVideoPlayerPlugin[] VideoPlayerPlugins { get; set; } = new Contracts.VideoPlayer.IVideoPlayerPlugin[0];

    /// <summary>
    /// The order matters: handlers are attached after InitializeComponent, so the named layout
    /// grids exist before any size or context event uses them.
    /// </summary>
    public ViewView()
    {
      // Put the form into the ready state on creation.  This would be a good choice for setting defaults.
      InitializeComponent();

      // Initialize data context
      DataContextChanged += OnDataContextChanged;

      // Hide previewvideoplayer if the window size is going beyond its size.
      SizeChanged += OnSizeChanged;

      // Set a load event.
      Loaded += async (sender, e) =>
      {
        // Cast the data context to the panel view model.
        PanelViewModel viewModel = (PanelViewModel) DataContext;

        // Call the loaded event on the view model.
        await viewModel.Loaded();
      };

      // Loaded and Unloaded cast DataContext to PanelViewModel while OnDataContextChanged casts it
      // to ViewViewModel, so the same context has to pass both casts.
      Unloaded += (sender, e) =>
      {
        // Cast the data context to the panel view model.
        PanelViewModel viewModel = (PanelViewModel) DataContext;

        // Call the unloaded event on the view model.
        viewModel.Unloaded();
      };
    }

    /// <summary>
    ///   Called when the data context has changed so you can use the data you need.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (ViewViewModel != null)
        ViewViewModel.PropertyChanged -= PropertyChanged;
      // Cast the data context to the view view model.
      ViewViewModel = (ViewViewModel) DataContext;

      // Set the property changed event handler.
      if (ViewViewModel != null)
        ViewViewModel.PropertyChanged += PropertyChanged;
    }

    /// <summary>
    ///   Triggers when size of window has changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      HideVideoPlayerOutOfBounds();
    }

    /// <summary>
    ///   This method checks for video player preview control out of bound.
    /// </summary>
    private void HideVideoPlayerOutOfBounds()
    {
      // Initialize template grids
      HideVideoPlayerOutOfBounds(_2x2, new Size(ActualWidth, ActualHeight));
      // All three layouts are checked, not just the selected one, so each cell already has the
      // right visibility when the template changes.
      HideVideoPlayerOutOfBounds(_1x5, new Size(ActualWidth, ActualHeight));
      // The 3x3 layout has nine cells, so its lower and right cells are the first to pass the
      // control's edge as it shrinks.
      HideVideoPlayerOutOfBounds(_3x3, new Size(ActualWidth, ActualHeight));
    }

    /// <summary>
    /// newSize is the size of this whole control, and each Border's position is measured from this
    /// control's top-left corner.
    /// </summary>
    private void HideVideoPlayerOutOfBounds(Grid template, Size newSize)
    {
      // Each cell of a layout grid is a Grid whose second child must be the Border that hosts the
      // player; a cell shaped any other way throws on the index or the cast.
      foreach (Border container in template.Children.OfType<Grid>().Select(x => (Border) x.Children[1]))
      {
        Point point = container.TranslatePoint(new Point(0, 0), this);
        // A player is collapsed as soon as its Border's right or bottom edge passes this control's
        // edge, with 56 units held back from the height. Only the child is collapsed, so the cell
        // keeps its place in the layout.
        if (container.Child != null) container.Child.Visibility = newSize.Width < container.ActualWidth + point.X || newSize.Height - 56 < container.ActualHeight + point.Y ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    ///   Triggers when any property changed event occurs and notify it accordingly.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a saved item (one with a key) gets collection tracking and a plugin array when the
      // view model finishes initializing.
      if (e.PropertyName == nameof(ViewViewModel.IsInitialized) && ViewViewModel.IsInitialized)
      {
        // Check if the item has a key.
        if (ViewViewModel.Item.Key != null)
        {
          // Listen to assigned cameras collection changed event.
          ViewViewModel.AssignedCameraKeys.CollectionChanged += AssignedCameraKeysCollectionChanged;

          // Initialize video player plugins of the selected template.
          InitializeVideoPlayerPlugins();
        }
      }
      else
      {
        // On a template change every plugin is disconnected and every cell in all three layouts is
        // blanked before a new, empty plugin array is made. The old plugin instances are not kept.
        if (e.PropertyName == nameof(ViewViewModel.Template))
        {
          // Disconnect already used container player.
          foreach (var plugin in VideoPlayerPlugins.Where(x => x != null)) plugin.Disconnect();

          // Clear selected template containers.
          foreach (Border container in _2x2.Children.OfType<Grid>().Concat(_1x5.Children.OfType<Grid>()).Concat(_3x3.Children.OfType<Grid>()).Select(x => (Border) x.Children[1]))
          {
            // Hidden, not Collapsed, so the cleared cell keeps its space in the grid.
            if (container.Child != null) container.Child.Visibility = Visibility.Hidden;
            // White marks an empty cell. SetCamera sets Black on a cell once a camera is assigned.
            container.Background = Brushes.White;
          }

          // Initialize video player plugins of the selected template.
          InitializeVideoPlayerPlugins();
        }
        else if (e.PropertyName == nameof(ViewViewModel.AssignedCameraKeys))
        {
          // Listen to assigned cameras collection changed event.
          ViewViewModel.AssignedCameraKeys.CollectionChanged += AssignedCameraKeysCollectionChanged;
        }
        else if (e.PropertyName == nameof(ViewViewModel.IsClosed) && ViewViewModel.IsClosed)
        {
          // Dispose video player plugins.
          foreach (var plugin in VideoPlayerPlugins.Where(x => x != null)) plugin.Dispose();
        }
      }
    }

    /// <summary>
    ///   Initialize video player plugins of the selected template.
    /// </summary>
    private void InitializeVideoPlayerPlugins()
    {
      // Check if the selected template is 2x2.
      if (ViewViewModel.Template == TemplateType._2x2)
      {
        // Set the number of our plugins.
        VideoPlayerPlugins = new Contracts.VideoPlayer.IVideoPlayerPlugin[4];
      }
      else if (ViewViewModel.Template == TemplateType._1x5)
      {
        // Set the number of our plugins.
        VideoPlayerPlugins = new Contracts.VideoPlayer.IVideoPlayerPlugin[6];
      }
      else if (ViewViewModel.Template == TemplateType._3x3)
      {
        // Set the number of our plugins.
        VideoPlayerPlugins = new Contracts.VideoPlayer.IVideoPlayerPlugin[9];
      }
    }

    /// <summary>
    ///   Triggers when view designer or every tab of the template has been loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ViewDesignerLoaded(object sender, RoutedEventArgs e)
    {
      // Errors thrown here, or in SetCamera before its first await, go to
      // GlobalContext.HandleException rather than up to the caller.
      try
      {
        //  Set the cameras to the container.
        if (!IsViewDesignerLoaded && ViewDesigner.IsSelected)
        {
          // The flag is set before the cameras are assigned, so a failure partway through is not
          // retried on a later load.
          IsViewDesignerLoaded = true;

          // Assigned cameras to its container.
          for (int x = 0; x < VideoPlayerPlugins.Count(); x++) SetCamera(ViewViewModel.AssignedCameraKeys[x], x);

          // Call method to recheck video player preview if it is still located at the panel bound.
          HideVideoPlayerOutOfBounds();
        }
      }
      catch (Exception exception)
      {
        // Handle the exception.
        GlobalContext.HandleException(exception, nameof(ViewDesignerLoaded), nameof(ViewView));
      }
    }

    /// <summary>
    /// Keeps the shown cells in step with the assigned keys: a new key at an index loads that
    /// cell's camera.
    /// </summary>
    private void AssignedCameraKeysCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // The handler assumes one key per change: SingleOrDefault throws when a change brings more
      // than one key, and a Remove or Reset change has null NewItems, which throws here as well.
      SetCamera(e.NewItems.OfType<string>().SingleOrDefault(), e.NewStartingIndex);
    }

    /// <summary>
    /// This is async void, so callers do not wait for it. Two cells can be loading at once, and an
    /// exception after the first await is not caught by the try block in ViewDesignerLoaded.
    /// </summary>
    private async void SetCamera(string assignedCameraKey, int index)
    {
      // Check if the container of the video player preview has an assigned camera.
      if (assignedCameraKey != null)
      {
        // Get the selected camera based on the camera key provided by the assigned camera.
        CameraItemViewModel assignedCamera = ViewViewModel.Cameras.SingleOrDefault(x => x.Key == assignedCameraKey);
        // A key with no matching camera leaves the cell as it is, neither shown nor cleared.
        if (assignedCamera != null)
        {
          // Initialize videoPlayer camera data.
          Contracts.VideoPlayer.Camera camera = JsonConvert.DeserializeObject<Contracts.VideoPlayer.Camera>(assignedCamera.Item.Metadata.SingleOrDefault(x => x.Application == assignedCamera.PluginId)?.Values ?? string.Empty);

          // Get available plugins.
          var plugin = new MEFPluginLoader<Contracts.VideoPlayer.IVideoPlayerPlugin>(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lanmerel\\Plugins");

          // Assign plugin to the selected pictureControl.
          VideoPlayerPlugins[index] = plugin.Plugins.SingleOrDefault(x => x.PluginName == assignedCamera.PluginId);

          // Check if plugin is not empty.
          if (VideoPlayerPlugins[index] != null)
          {
            // Check if plugin type is overlay.
            if (VideoPlayerPlugins[index].PluginType == Contracts.VideoPlayer.PluginType.Overlay)
              VideoPlayerPlugins[index].ShowVideoPlayer(GetVideoPlayerContainer(index));
            else
            {
              // Get container body control.
              GetVideoPlayerContainer(index).Child = new System.Windows.Forms.Integration.WindowsFormsHost();

              // Show video player.
              VideoPlayerPlugins[index].ShowVideoPlayer(GetVideoPlayerContainer(index).Child);
            }

            // Keep this cell's plugin, as the plugin array can be replaced while awaiting.
            var videoPlayerPlugin = VideoPlayerPlugins[index];

            // Set the plugin's user credentials from the stored plugin metadata.
            videoPlayerPlugin.SetUserCredentials(await GlobalContext.GetPluginMetadata(assignedCamera.PluginId));

            // Listen for save user credentials event.
            videoPlayerPlugin.SaveUserCredentials += GlobalContext.OnSaveUserCredentials;

            // Initialize camera.
            await videoPlayerPlugin.SetCameraAsync(camera);

            // Do not listen to save user credentials event.
            videoPlayerPlugin.SaveUserCredentials -= GlobalContext.OnSaveUserCredentials;

            // Set live video playback if the plugin still belongs to this cell.
            if (videoPlayerPlugin == VideoPlayerPlugins.ElementAtOrDefault(index)) videoPlayerPlugin.Live();
          }
          else
          {
            // No plugin with this name was found, so the cell shows a notice with the plugin id in
            // place of video.
            GetVideoPlayerContainer(index).Child = GlobalContext.AddNullText(14, assignedCamera.PluginId);
          }

          // Show video player preview.
          GetVideoPlayerContainer(index).Visibility = Visibility.Visible;

          // Set our container background
          GetVideoPlayerContainer(index).Background = Brushes.Black;
        }
      }
      else
      {
        // Disconnect already used container player.
        if (VideoPlayerPlugins[index] != null) VideoPlayerPlugins[index].Disconnect();

        // Hide video player preview.
        GetVideoPlayerContainer(index).Visibility = Visibility.Hidden;

        // Set our container background
        ((Grid) GetVideoPlayerContainer(index).Parent).Background = Brushes.White;
      }
    }

    /// <summary>
    /// The index is a cell position in the selected template's grid: 0 to 3 for 2x2, 0 to 5 for
    /// 1x5, 0 to 8 for 3x3. If Template matches none of the three cases, template stays null and
    /// the last line throws.
    /// </summary>
    private Border GetVideoPlayerContainer(int index)
    {
      Grid template = null;

      // Check what template was selected
      switch (ViewViewModel.Template)
      {
        // Each case maps the selected template to its named grid in the XAML, and the grid's
        // children are taken in order as cell indexes.
        case TemplateType._2x2:
          template = _2x2;
          break;

        case TemplateType._1x5:
          template = _1x5;
          break;

        case TemplateType._3x3:
          template = _3x3;
          break;
      }

      return (Border) ((Grid) template.Children[index]).Children[1];
    }
  }
}
