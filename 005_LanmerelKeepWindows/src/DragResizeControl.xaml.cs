using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lanmerel.Keep.Windows
{
    [ContentProperty("Content")]
    public partial class DragResizeControl : Thumb
    {
        #region Constants

        /// <summary>
        /// Width and height are never set below this many pixels, which is also the size of each
        /// resize handle in the template.
        /// </summary>
        private const int MINIMUM_SIZE = 6;
        /// <summary>
        /// An edge within this many canvas units of another item's matching edge, on either side,
        /// is pulled onto it.
        /// </summary>
        private const int SNAP_DISTANCE = 4;

        #endregion Constants

        #region Properties

        #region X defines where the control will be placed on the X-axis

        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(int), typeof(DragResizeControl), new PropertyMetadata(0, new PropertyChangedCallback(OnXChanged)));

        /// <summary>
        /// Working copy of the left position while a drag or resize is in progress. X itself is
        /// only written back in EndDrag, so the resize handlers can still read X as the left edge
        /// from before the gesture.
        /// </summary>
        private int x { get; set; }
        public int X
        {
            get { return (int)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        /// <summary>
        /// Keeps the working copy in step with the property and places the control on the canvas,
        /// so an X set from outside takes effect without a drag.
        /// </summary>
        private static void OnXChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (DragResizeControl)target;
            control.x = control.X;
            Canvas.SetLeft(control.Root, control.X);
        }

        #endregion X defines where the control will be placed on the X-axis

        #region Y defines where the control will be placed on the Y-axis

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(int), typeof(DragResizeControl), new PropertyMetadata(0, new PropertyChangedCallback(OnYChanged)));

        private int y { get; set; }
        public int Y
        {
            get { return (int)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        /// <summary>
        /// Same rule as OnXChanged, for the top edge.
        /// </summary>
        private static void OnYChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (DragResizeControl)target;
            control.y = control.Y;
            Canvas.SetTop(control.Root, control.Y);
        }

        #endregion Y defines where the control will be placed on the Y-axis

        #region Zoom defines the zoom level of the control's canvas

        /// <summary>
        /// Gets or sets the zoom of the control's canvas.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(DragResizeControl), new PropertyMetadata(1.0, new PropertyChangedCallback(OnZoomChanged)));

        /// <summary>
        /// The zoom scales the template's ScaleTransform, which is a LayoutTransform, so the layout
        /// size of the control grows and shrinks with the zoom.
        /// </summary>
        private static void OnZoomChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DragResizeControl control = (DragResizeControl)target;
            control.UpdateZoom();
        }

        #endregion Zoom defines the zoom level of the control's canvas

        #region IsSelected defines whether the control is selected

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DragResizeControl), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));

        /// <summary>
        /// The border and the eight handles come from the template. If the template has not been
        /// applied yet, FindName returns null and nothing changes here.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DragResizeControl control = (DragResizeControl)target;

            //update the border of the selected reader
            var selectionBorder = (Border)control.Root.Template.FindName("SelectionBorder", control.Root);
            if (selectionBorder != null)
            {
                // The border's child is the grid that holds the content and the handles. The
                // handles are shown only while the control is selected.
                var border = (Grid)selectionBorder.Child;
                if (control.IsSelected)
                {
                    selectionBorder.BorderBrush = Brushes.SteelBlue;
                    foreach (var thumb in border.Children.OfType<Thumb>())
                    {
                        thumb.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    selectionBorder.BorderBrush = Brushes.Transparent;
                    foreach (var thumb in border.Children.OfType<Thumb>())
                    {
                        thumb.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        #endregion IsSelected defines whether the control is selected

        #region SnapGridItems defines the list of control the floor item will attempt to snap to when dragged

        /// <summary>
        /// A list of other control's we will attempt to snap to when moving this control.
        /// </summary>
        public IEnumerable<IDragResize> SnapGridItems
        {
            get { return (IEnumerable<IDragResize>)GetValue(SnapGridItemsProperty); }
            set { SetValue(SnapGridItemsProperty, value); }
        }

        public static readonly DependencyProperty SnapGridItemsProperty =
            DependencyProperty.Register("SnapGridItems", typeof(IEnumerable<IDragResize>), typeof(DragResizeControl), new PropertyMetadata(default(IEnumerable<IDragResize>)));

        #endregion SnapGridItems defines the list of control the floor item will attempt to snap to when dragged

        #region Container defines the control that will be used to calculate snaps

        /// <summary>
        /// The control acting as a canvase.  This will be used to calculate the control's
        /// size when the user is dragging the control.
        /// </summary>
        public FrameworkElement Container
        {
            get { return (FrameworkElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

        public static readonly DependencyProperty ContainerProperty =
            DependencyProperty.Register("Container", typeof(FrameworkElement), typeof(DragResizeControl), new PropertyMetadata(default(FrameworkElement)));

        #endregion Container defines the control that will be used to calculate snaps

        #region MaintainAspectRatio defines whether the width and height should maintain an aspect ratio when resizing.

        /// <summary>
        /// Whether to mainain the aspect ratio when resizing.
        /// </summary>
        public bool MaintainAspectRatio
        {
            get { return (bool)GetValue(MaintainAspectRatioProperty); }
            set { SetValue(MaintainAspectRatioProperty, value); }
        }

        public static readonly DependencyProperty MaintainAspectRatioProperty =
            DependencyProperty.Register("MaintainAspectRatio", typeof(bool), typeof(DragResizeControl), new PropertyMetadata(false));

        #endregion MaintainAspectRatio defines whether the width and height should maintain an aspect ratio when resizing.

        #region Content

        public FrameworkElement Content { get; set; }
        private int OrignalWidth { get; set; }
        private int OrignalHeight { get; set; }

        #endregion Content

        #endregion Properties

        #region Constructor

        public DragResizeControl()
        {
            InitializeComponent();
            this.Loaded += (sender, e) => this.UpdateZoom();
        }

        #endregion Constructor

        #region Drag Resize Move

        #region Dragging

        /// <summary>
        /// Sizes are captured at the start of each resize. The corner handlers take the new left
        /// and top from these, and the aspect ratio is taken from their proportions. A zero
        /// original size gives a ratio of infinity or NaN.
        /// </summary>
        private void StartDrag(object sender, DragStartedEventArgs e)
        {
            //on start of drag, store Height and Width of Content
            this.OrignalWidth = (int)Math.Round(this.Content.Width);
            this.OrignalHeight = (int)Math.Round(this.Content.Height);
        }

        /// <summary>
        /// Moves the whole control. A move has no DragStarted handler on the root, so the original
        /// size is not captured for it.
        /// </summary>
        private void Dragging(object sender, DragDeltaEventArgs e)
        {
            //store top and left so we can change with snap grid if needed
            this.x = (int)Math.Round(Canvas.GetLeft(this.Root) + e.HorizontalChange);
            // The snap reads and overwrites x and y, so they have to be set before SnapGrid runs
            // and applied only after it.
            this.y = (int)Math.Round(Canvas.GetTop(this.Root) + e.VerticalChange);

            //if the drag operation has caused an edge to move closer to a snap edge from another control snap to it
            this.SnapGrid();

            //move the drag control to the requested location
            Canvas.SetLeft(Root, x);
            Canvas.SetTop(Root, y);
        }

        /// <summary>
        /// Shared by the move and every resize handle. It commits the working position to X and Y,
        /// which in turn calls Canvas.SetLeft and Canvas.SetTop, and then removes the guide lines.
        /// </summary>
        private void EndDrag(object sender, DragCompletedEventArgs e)
        {
            X = x;
            Y = y;

            this.ClearSnapGridLines();
        }

        #endregion Dragging

        #endregion Drag Resize Move

        #region Zoom

        private void UpdateZoom()
        {
            // Does nothing if the template has not been applied, because FindName then returns null;
            // the zoom is applied again once the control has loaded.
            var transform = (ScaleTransform)this.Root.Template.FindName("ScaleTransform", this.Root);
            if (transform == null)
            {
                return;
            }
            transform.ScaleX = this.Zoom;
            transform.ScaleY = this.Zoom;
        }

        #endregion Zoom

        #region Resizing Corners

        #region LeftTopResize

        /// <summary>
        /// The new size comes from the current ActualWidth and ActualHeight plus this delta. The
        /// left and top are then worked out again from the values at the start of the drag, so the
        /// right and bottom edges stay put. For example, with X = 100 and an original width of 50,
        /// a width of 40 gives x = 100 + (50 - 40) = 110.
        /// </summary>
        private void LeftTopResize(object sender, DragDeltaEventArgs e)
        {
            double width = Math.Round(Content.ActualWidth - e.HorizontalChange);
            double height = Math.Round(Content.ActualHeight - e.VerticalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //Set Aspect Raio
            this.CalculateAspectRatio(width, height);

            //move T and L to stay in place
            this.x = width > MINIMUM_SIZE ? (int)Math.Round(this.X + (this.OrignalWidth - this.Content.Width)) : (this.X + (this.OrignalWidth - MINIMUM_SIZE));
            // At the minimum size the left and top are pinned to the position the edge reaches at
            // 6 pixels, so the box does not slide once it can shrink no further.
            this.y = height > MINIMUM_SIZE ? (int)Math.Round(this.Y + (this.OrignalHeight - this.Content.Height)) : (this.Y + (this.OrignalHeight - MINIMUM_SIZE));
            Canvas.SetLeft(Root, this.x);
            Canvas.SetTop(Root, this.y);

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion LeftTopResize

        #region CenterTopResize

        /// <summary>
        /// Moves the top edge by adding the delta to the current canvas top, not by working from Y.
        /// Because of that, a drag can move the top edge without a matching change in height.
        /// </summary>
        private void CenterTopResize(object sender, DragDeltaEventArgs e)
        {
            //does not support changing top while maintaining aspect ratio

            //set this regardless if it maintains ratio
            double height = Math.Round(Content.ActualHeight - e.VerticalChange);
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //move T
            this.y = height > MINIMUM_SIZE ? (int)Math.Round(Canvas.GetTop(this.Root) + e.VerticalChange) : (this.Y + (this.OrignalHeight - MINIMUM_SIZE));
            Canvas.SetTop(Root, y);

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion CenterTopResize

        #region RightTopResize

        /// <summary>
        /// Only the top is moved, so that the bottom stays fixed. The left edge is kept.
        /// </summary>
        private void RightTopResize(object sender, DragDeltaEventArgs e)
        {
            double width = Math.Round(Content.ActualWidth + e.HorizontalChange);
            double height = Math.Round(Content.ActualHeight - e.VerticalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //Set Asepect Raio
            this.CalculateAspectRatio(width, height);

            //move T to stay in place
            this.y = height > MINIMUM_SIZE ? (int)Math.Round(this.Y + (this.OrignalHeight - this.Content.Height)) : (this.Y + (this.OrignalHeight - MINIMUM_SIZE));
            Canvas.SetTop(Root, this.y);

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion RightTopResize

        #region RightCenterResize

        /// <summary>
        /// The left and top stay the same, so the box grows or shrinks to the right.
        /// </summary>
        private void RightCenterResize(object sender, DragDeltaEventArgs e)
        {
            //does not support changing right while maintaining aspect ratio

            double width = Math.Round(Content.ActualWidth + e.HorizontalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion RightCenterResize

        #region RightBottomResize

        private void RightBottomResize(object sender, DragDeltaEventArgs e)
        {
            double width = Math.Round(Content.ActualWidth + e.HorizontalChange);
            double height = Math.Round(Content.ActualHeight + e.VerticalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //Set Aspect Raio
            this.CalculateAspectRatio(width, height);

            //this resizes from top left, do not need to change top and left

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion RightBottomResize

        #region LeftCenterResize

        /// <summary>
        /// The left edge follows the pointer from the current canvas position. At the minimum width
        /// it is pinned as in LeftTopResize.
        /// </summary>
        private void LeftCenterResize(object sender, DragDeltaEventArgs e)
        {
            //does not support changing left while maintaining aspect ratio

            double width = Math.Round(Content.ActualWidth - e.HorizontalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;

            x = width > MINIMUM_SIZE ? (int)Math.Round(Canvas.GetLeft(this.Root) + e.HorizontalChange) : (this.X + (this.OrignalWidth - MINIMUM_SIZE));
            Canvas.SetLeft(Root, x);

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion LeftCenterResize

        #region LeftBottomResize

        /// <summary>
        /// Only the left edge is moved, so that the right edge stays fixed. The top stays fixed
        /// because the height grows downward.
        /// </summary>
        private void LeftBottomResize(object sender, DragDeltaEventArgs e)
        {
            double width = Math.Round(Content.ActualWidth - e.HorizontalChange);
            double height = Math.Round(Content.ActualHeight + e.VerticalChange);

            //set this regardless if it maintains ratio
            Content.Width = width > MINIMUM_SIZE ? width : MINIMUM_SIZE;
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //Set Aspect Raio
            this.CalculateAspectRatio(width, height);

            //move L to stay in place
            this.x = width > MINIMUM_SIZE ? (int)Math.Round(this.X + (this.OrignalWidth - this.Content.Width)) : (this.X + (this.OrignalWidth - MINIMUM_SIZE));
            Canvas.SetLeft(Root, x);

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion LeftBottomResize

        #region CenterBottomResize

        /// <summary>
        /// The left and top stay the same, so the box grows or shrinks downward.
        /// </summary>
        private void CenterBottomResize(object sender, DragDeltaEventArgs e)
        {
            //does not support changing bottom while maintaining aspect ratio

            //set this regardless if it maintains ratio
            double height = Math.Round(Content.ActualHeight + e.VerticalChange);
            Content.Height = height > MINIMUM_SIZE ? height : MINIMUM_SIZE;

            //this resizes from top left, do not need to change top and left

            //mark event as handled so that the drag in whitespace
            //code of the container canvas doesnt get called
            e.Handled = true;
        }

        #endregion CenterBottomResize

        #region Calculate

        /// <summary>
        /// Takes the unclamped size the handle asked for. The longer side of the original size
        /// decides which side is derived. For example, from an original 40x20 (ratio 2), a
        /// requested height of 30 gives a width of 60. The check against MINIMUM_SIZE is made on
        /// the derived value, not on the side it is derived from.
        /// </summary>
        private void CalculateAspectRatio(double width, double height)
        {
            //MaintainAspectRatio settings
            if (this.MaintainAspectRatio)
            {
                // height / width is aspect ratio, we want to keep aspect ratio
                // therefore ratio drawing * width = height
                // the other hand width = height * ratio OR width * ratio = height

                double ratio;
                // When the two sides are equal, the width is derived from the height.
                if (OrignalHeight > OrignalWidth)
                {
                    //calculate height based on width
                    //H > W then height = Ratio * width else height = ratio * minimum()
                    ratio = ((double)OrignalHeight / (double)OrignalWidth);
                    height = ratio * width;
                    this.Content.Height = height > MINIMUM_SIZE ? ratio * width : ratio * MINIMUM_SIZE;
                }
                else
                {
                    //calculate width based on height
                    //W >= H then width = Ratio * height else width = ratio * minimum()
                    ratio = ((double)OrignalWidth / (double)OrignalHeight);
                    width = ratio * height;
                    this.Content.Width = width > MINIMUM_SIZE ? ratio * height : ratio * MINIMUM_SIZE;
                }
            }
        }

        #endregion Calculate

        #endregion Resizing Corners

        #region SnapGrid

        /// <summary>
        /// Snaps the edges of this control to any visible edges of the other control's in the canvas
        /// within a certain tolerance (currently 4 pixels)
        /// </summary>
        private void SnapGrid()
        {
            //Snap Grid
            if (this.SnapGridItems != null)
            {
                //after we move the control we want to remove the snap grid lines and reset (in case we're no longer lined up to remove old lines)
                ClearSnapGridLines();

                //get associated viewmodel so that we can set its height and width during property changes (for snap grid)
                var associatedObject = (IDragResize)Content.DataContext;

                // The working position may be changed by each item in turn, so a later item's snap
                // can override an earlier one's. The item's own view model is left out by
                // reference.
                foreach (var item in this.SnapGridItems.Where(x => x != associatedObject))
                {
                    // Check left edge
                    if ((this.x - item.X) <= SNAP_DISTANCE && (this.x - item.X) >= -SNAP_DISTANCE)
                    {
                        this.x = item.X;

                        //Set Display in canvas
                        Line leftSnapLine = new Line()
                        {
                            Opacity = .5,
                            X1 = x,
                            X2 = x,
                            Y1 = y + associatedObject.Height,
                            Y2 = item.Y,
                            Stroke = new SolidColorBrush(Colors.SteelBlue),
                            StrokeThickness = 1
                        };
                        ((Canvas)this.Container).Children.Add(leftSnapLine);
                    }

                    // Check right edge
                    if (((this.x + associatedObject.Width) - (item.X + item.Width)) <= SNAP_DISTANCE && ((this.x + associatedObject.Width) - (item.X + item.Width)) >= -SNAP_DISTANCE)
                    {
                        // Right edges are lined up by moving the left edge, so the width stays the
                        // same.
                        this.x = (item.X + item.Width) - associatedObject.Width;

                        //Set Display in canvas
                        Line rightSnapLine = new Line()
                        {
                            Opacity = .5,
                            X1 = x + associatedObject.Width,
                            X2 = x + associatedObject.Width,
                            Y1 = y + associatedObject.Height,
                            Y2 = item.Y,
                            Stroke = new SolidColorBrush(Colors.SteelBlue),
                            StrokeThickness = 1
                        };
                        ((Canvas)this.Container).Children.Add(rightSnapLine);
                    }

                    // Check top edge
                    if ((this.y - item.Y) <= (SNAP_DISTANCE) && ((this.y - item.Y) >= -SNAP_DISTANCE))
                    {
                        // Top edges are lined up. The guide line runs from this control's right
                        // edge to the other item's left edge.
                        this.y = item.Y;

                        //Set Display in canvas
                        Line topSnapLine = new Line()
                        {
                            Opacity = .5,
                            X1 = x + associatedObject.Width,
                            X2 = item.X,
                            Y1 = y,
                            Y2 = y,
                            Stroke = new SolidColorBrush(Colors.SteelBlue),
                            StrokeThickness = 1
                        };
                        ((Canvas)this.Container).Children.Add(topSnapLine);
                    }
                    // Check bottom edge
                    if (((this.y + associatedObject.Height) - (item.Y + item.Height)) <= SNAP_DISTANCE && ((this.y + associatedObject.Height) - (item.Y + item.Height)) >= -SNAP_DISTANCE)
                    {
                        // Bottom edges are lined up by moving the top, so the height stays the
                        // same.
                        this.y = (item.Y + item.Height) - associatedObject.Height;

                        //Set Display in canvas
                        Line bottomSnapLine = new Line()
                        {
                            Opacity = .5,
                            X1 = x + associatedObject.Width,
                            X2 = item.X,
                            Y1 = y + associatedObject.Height,
                            Y2 = y + associatedObject.Height,
                            Stroke = new SolidColorBrush(Colors.SteelBlue),
                            StrokeThickness = 1
                        };
                        ((Canvas)this.Container).Children.Add(bottomSnapLine);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the lines in the control's Container canvas
        /// </summary>
        private void ClearSnapGridLines()
        {
            // Removes every Line on the container canvas, not only the lines added here. The list
            // is copied first so that the collection is not changed while it is being enumerated.
            foreach (var line in ((Canvas)this.Container).Children.OfType<Line>().ToList())
            {
                ((Canvas)this.Container).Children.Remove(line);
            }
        }

        #endregion SnapGrid
    }
}
