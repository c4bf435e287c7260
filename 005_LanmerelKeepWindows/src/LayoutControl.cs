/*
 * A WPF Thumb wrapping one item of a form designer, letting the user move and resize it when the
 * form is in customization mode. On load it takes the form view model from RootContainer, the
 * parent from Container and its own item from DataContext. Dragging hit-tests under the mouse for
 * named drop-area Borders and shows the first usable one; releasing rewrites the AssignedControls
 * lists of the view-model tree, then asks the form view model to clean up. Resize handlers set
 * this element's Width or Height, never below 20.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Thumb derives from Control and has no content slot of its own, so this attribute routes a
    /// XAML child element into the Content property below.
    /// </summary>
    [ContentProperty("Content")]
    public class LayoutControl : Thumb
    {
        /// <summary>
        /// Element whose DataContext must be the CustomFormViewModel; it is also the subtree
        /// searched for drop areas and the surface the hit test runs on.
        /// </summary>
        public static readonly DependencyProperty RootContainerProperty = DependencyProperty.Register("RootContainer", typeof(FrameworkElement), typeof(LayoutControl), new PropertyMetadata(null));
        public FrameworkElement RootContainer
        {
            get { return (FrameworkElement)GetValue(RootContainerProperty); }
            set { SetValue(RootContainerProperty, value); }
        }

        /// <summary>
        /// Element of the parent list; its DataContext is read once on load as the ICustomForm this
        /// item belongs to, and it is cast to CustomForm when alignment changes.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(FrameworkElement), typeof(LayoutControl), new PropertyMetadata(null));
        public FrameworkElement Container
        {
            get { return (FrameworkElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LayoutControl), new PropertyMetadata(false, OnIsSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Shows selection by painting the border black; a transparent brush keeps the border's
        /// thickness in the layout, so the item doesn't shift when deselected.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) => ((LayoutControl)target).BorderBrush = ((LayoutControl)target).IsSelected ? Brushes.Black : Brushes.Transparent;

        public static readonly DependencyProperty SharedGroupSizeProperty = DependencyProperty.Register("SharedGroupSize", typeof(string), typeof(LayoutControl), new PropertyMetadata(null));
        public string SharedGroupSize
        {
            get { return (string)GetValue(SharedGroupSizeProperty); }
            set { SetValue(SharedGroupSizeProperty, value); }
        }

        /// <summary>
        /// Receives the XAML child element; a plain CLR property rather than a dependency property.
        /// </summary>
        public FrameworkElement Content { get; set; }
        /// <summary>
        /// Form-wide view model taken from RootContainer on load; its IsCustomization flag gates
        /// dragging, and it resolves parents and cleans up after drops.
        /// </summary>
        public virtual CustomFormViewModel CustomFormViewModel { get; set; }

        /// <summary>
        /// Names that mark a Border as a drop area; hits and opacity changes only consider Borders
        /// carrying one of these names.
        /// </summary>
        private readonly string[] DROP_AREAS = new string[] { TOP_DROP_AREA, CENTER_DROP_AREA, BOTTOM_DROP_AREA, LEFT_DROP_AREA, RIGHT_DROP_AREA };
        /// <summary>
        /// Reused buffer filled by GetVisualHits, in the order the hit test reports visuals.
        /// </summary>
        private List<DependencyObject> VisualHits = new List<DependencyObject>();
        /// <summary>
        /// Smallest Width or Height the resize handlers will set, in device-independent pixels.
        /// </summary>
        private const int MINIMUM_SIZE = 20;
        private const string TOP_DROP_AREA = "TopDropArea";
        private const string CENTER_DROP_AREA = "CenterDropArea";
        private const string BOTTOM_DROP_AREA = "BottomDropArea";
        private const string LEFT_DROP_AREA = "LeftDropArea";
        private const string RIGHT_DROP_AREA = "RightDropArea";

        /// <summary>
        /// Parent's view model, captured once in OnLoaded; drop logic compares it with the hovered
        /// item's parent to tell same-list moves from moves between lists.
        /// </summary>
        private ICustomForm CustomFormContainer;
        /// <summary>
        /// This item's own view model, which is also the DataContext of its own drop areas; those
        /// areas are excluded from every drop-area search.
        /// </summary>
        protected CustomFormControlViewModel CustomFormControl;
        /// <summary>
        /// Rounded ActualWidth and ActualHeight captured by StartResize, used when the item's
        /// alignment matches the edge being dragged.
        /// </summary>
        private int OrignalWidth;
        private int OrignalHeight;
        /// <summary>
        /// Template part whose RenderTransform makes the item appear to follow the mouse without
        /// changing layout.
        /// </summary>
        private FrameworkElement SelectionBorder;

        public LayoutControl()
        {
            // Wiring waits for Loaded because it needs the data contexts and the applied template.
            Loaded += OnLoaded;
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF sets DataContext to DisconnectedSource when an item container is detached from
            // its items control; such a container is skipped, since the cast to
            // CustomFormControlViewModel below would throw.
            if (DataContext != BindingOperations.DisconnectedSource)
            {
                // Each cast throws on another type, so RootContainer, Container and this element
                // must carry a CustomFormViewModel, an ICustomForm and a
                // CustomFormControlViewModel respectively.
                CustomFormViewModel = (CustomFormViewModel)RootContainer.DataContext;
                CustomFormContainer = (ICustomForm)Container.DataContext;
                CustomFormControl = (CustomFormControlViewModel)DataContext;
                SelectionBorder = (FrameworkElement)Template.FindName("SelectionBorder", this);
                // Property changes of the item drive the alignment rule below; collection changes
                // go to an overridable hook.
                CustomFormControl.PropertyChanged += CustomFormControlPropertyChanged;
                CustomFormControl.AssignedControls.CollectionChanged += AssignedControlsCollectionChanged;
            }
        }
        /// <summary>
        /// Keeps the view in step with the item: an alignment change makes the parent's panel
        /// redraw, and a width set on a horizontally stretched item replaces Stretch with a fixed
        /// alignment, because CustomFormControlViewModel clears Width whenever alignment becomes
        /// Stretch.
        /// </summary>
        protected virtual void CustomFormControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Asks the parent CustomForm's ItemsPanelTemplate element to re-render; Container must
            // be a CustomForm or the cast throws.
            if (e.PropertyName == nameof(CustomFormControl.HorizontalAlignment) || e.PropertyName == nameof(CustomFormControl.VerticalAlignment))
            {
                ((CustomForm)Container).ItemsPanelTemplate.InvalidateVisual();
            }
            // A null Width, as produced by switching to Stretch, is ignored here, which avoids a
            // loop with OnHorizontalAlignmentChanged.
            if (e.PropertyName == nameof(CustomFormControl.Width) && CustomFormControl.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                if (CustomFormControl.Width.HasValue)
                {
                    // A parent that is not a CustomFormContainerViewModel counts as vertical.
                    // Example: setting Width to 150 on a stretched item in a horizontal row makes
                    // it Left-aligned; in a column it becomes Center-aligned.
                    switch ((CustomFormContainer as CustomFormContainerViewModel)?.Orientation ?? Orientation.Vertical)
                    {
                        case Orientation.Vertical:
                            CustomFormControl.HorizontalAlignment = HorizontalAlignment.Center;
                            break;
                        case Orientation.Horizontal:
                            CustomFormControl.HorizontalAlignment = HorizontalAlignment.Left;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Empty hook so derived controls can react when this item's children change.
        /// </summary>
        protected virtual void AssignedControlsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on each mouse move of a drag and only previews the move, leaving the view models
        /// alone. Outside customization mode it returns without marking the event handled.
        /// </summary>
        protected void Dragging(object sender, DragDeltaEventArgs e)
        {
            if (!CustomFormViewModel.IsCustomization)
            {
                return;
            }
            // The thumb itself does not move, so each change is the total offset since the drag
            // started and is assigned, not added.
            SelectionBorder.RenderTransform = new TranslateTransform { X = e.HorizontalChange, Y = e.VerticalChange };
            // All drop areas are hidden first so that at most one is visible after this pass.
            UnselectDropArea();
            GetVisualHits();
            // Opacity 0 still takes part in WPF hit testing, so hidden drop areas are found; hits
            // come topmost first, so the usable area drawn on top wins.
            foreach (var visualHit in VisualHits.OfType<Border>().Where(x => DROP_AREAS.Contains(x.Name) && x.DataContext != CustomFormControl))
            {
                // Parent list of the hovered item, looked up from the form root; when the parents
                // differ, oldIndex and newIndex are positions in two different lists.
                var visualHitCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, (CustomFormControlViewModel)visualHit.DataContext);
                var oldIndex = CustomFormContainer.AssignedControls.IndexOf(CustomFormControl);
                var newIndex = visualHitCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)visualHit.DataContext);
                // Parent orientation decides which edges reorder within the list and which wrap
                // items in a new group; non-container parents count as vertical.
                var isHorizontal = ((visualHitCustomFormContainer as CustomFormContainerViewModel)?.Orientation ?? Orientation.Vertical) == Orientation.Horizontal;
                if (!SkipDropArea(visualHit, visualHitCustomFormContainer, oldIndex, newIndex, isHorizontal))
                {
                    // Shows the area a drop would use; EndDrag repeats the same search at release.
                    visualHit.Opacity = 1;
                    break;
                }
            }
            // Stops the bubbling DragDelta here so handlers on ancestor elements don't also react.
            e.Handled = true;
        }
        /// <summary>
        /// Applies the drop by editing the view models' AssignedControls lists; nothing is moved in
        /// the visual tree directly.
        /// </summary>
        protected void EndDrag(object sender, DragCompletedEventArgs e)
        {
            if (!CustomFormViewModel.IsCustomization)
            {
                return;
            }
            // Puts the preview back at its layout position and hides the drop areas before the
            // final search.
            SelectionBorder.RenderTransform = new TranslateTransform { X = 0, Y = 0 };
            UnselectDropArea();
            GetVisualHits();
            // Only the first candidate passing both SkipDropArea and the index check below is
            // applied; a candidate failing the index check lets the loop try the next hit.
            foreach (var visualHit in VisualHits.OfType<Border>().Where(x => DROP_AREAS.Contains(x.Name) && x.DataContext != CustomFormControl))
            {
                var visualHitCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, (CustomFormControlViewModel)visualHit.DataContext);
                var oldIndex = CustomFormContainer.AssignedControls.IndexOf(CustomFormControl);
                var newIndex = visualHitCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)visualHit.DataContext);
                var isHorizontal = ((visualHitCustomFormContainer as CustomFormContainerViewModel)?.Orientation ?? Orientation.Vertical) == Orientation.Horizontal;
                if (!SkipDropArea(visualHit, visualHitCustomFormContainer, oldIndex, newIndex, isHorizontal)) {
                    // newIndex is -1 when the hovered item is not in the list returned for it; the
                    // target list must also be non-empty.
                    if (newIndex >= 0 && visualHitCustomFormContainer.AssignedControls.Any())
                    {
                        // Top in a horizontal row means stacking above the target, so a column is
                        // needed; in a column it is a plain reorder.
                        if (visualHit.Name == TOP_DROP_AREA)
                        {
                            if (isHorizontal)
                            {
                                // A row of exactly two holding both items is dissolved instead:
                                // the dragged item moves to the front, then both replace the row
                                // at its slot in the grandparent. Example: grandparent [X, Row[A,
                                // B], Y], dragging B onto A's top gives [X, B, A, Y].
                                if (CustomFormContainer == visualHitCustomFormContainer && CustomFormContainer.AssignedControls.Count == 2)
                                {
                                    if(CustomFormContainer.AssignedControls.IndexOf(CustomFormControl) == 1)
                                    {
                                        CustomFormContainer.AssignedControls.Move(1, 0);
                                    }
                                    var containerCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, CustomFormContainer) ?? CustomFormContainer;
                                    var oldContainerContainerIndex = containerCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)CustomFormContainer);
                                    // Both items are read from the removed row, which still holds
                                    // them, so they briefly sit in two lists.
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex, CustomFormContainer.AssignedControls[0]);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex + 1, CustomFormContainer.AssignedControls[1]);
                                }
                                else
                                {
                                    // Otherwise a new vertical container takes the target's slot
                                    // and holds the dragged item above the target. Example: row
                                    // [A, T, C] with Z dropped on T's top becomes [A, Column[Z,
                                    // T], C].
                                    var layoutContainer = CustomFormContainerViewModel.Create();
                                    layoutContainer.Orientation = Orientation.Vertical;
                                    visualHitCustomFormContainer.AssignedControls.Insert(newIndex, layoutContainer);
                                    layoutContainer.AssignedControls.Add(CustomFormControl);
                                    layoutContainer.AssignedControls.Add((CustomFormControlViewModel)visualHit.DataContext);
                                    // Removals come last so newIndex, taken before any change,
                                    // still marks the target's slot when the new container is
                                    // inserted.
                                    CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                    visualHitCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)visualHit.DataContext);
                                }
                            }
                            else
                            {
                                CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                // A same-list move from above the target uses newIndex - 1 because
                                // removing the dragged item moved the target one place earlier.
                                // Example: [A, B, C], A onto C's top: removal gives [B, C], insert
                                // at 1 gives [B, A, C].
                                visualHitCustomFormContainer.AssignedControls.Insert(oldIndex > newIndex || CustomFormContainer != visualHitCustomFormContainer ? newIndex : newIndex - 1, CustomFormControl);
                            }
                        }
                        else if (visualHit.Name == BOTTOM_DROP_AREA)
                        {
                            // Bottom mirrors Top: the dragged item ends after the target, so a
                            // two-item row is dissolved with it second and a new column holds
                            // [target, dragged].
                            if (isHorizontal)
                            {
                                if (CustomFormContainer == visualHitCustomFormContainer && CustomFormContainer.AssignedControls.Count == 2)
                                {
                                    if (CustomFormContainer.AssignedControls.IndexOf(CustomFormControl) == 0)
                                    {
                                        CustomFormContainer.AssignedControls.Move(0, 1);
                                    }
                                    var containerCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, CustomFormContainer) ?? CustomFormContainer;
                                    var oldContainerContainerIndex = containerCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex, CustomFormContainer.AssignedControls[0]);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex + 1, CustomFormContainer.AssignedControls[1]);
                                }
                                else
                                {
                                    var layoutContainer = CustomFormContainerViewModel.Create();
                                    layoutContainer.Orientation = Orientation.Vertical;
                                    visualHitCustomFormContainer.AssignedControls.Insert(newIndex, layoutContainer);
                                    layoutContainer.AssignedControls.Add((CustomFormControlViewModel)visualHit.DataContext);
                                    layoutContainer.AssignedControls.Add(CustomFormControl);
                                    CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                    visualHitCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)visualHit.DataContext);
                                }
                            }
                            else
                            {
                                CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                // Inserts after the target with newIndex + 1, except for a
                                // same-list move from above, where removal already shifted the
                                // target. Example: [A, B, C], A onto B's bottom: [B, C], insert at
                                // 1 gives [B, A, C]; C onto A's bottom: [A, B], insert at 1 gives
                                // [A, C, B].
                                visualHitCustomFormContainer.AssignedControls.Insert(oldIndex > newIndex || CustomFormContainer != visualHitCustomFormContainer ? newIndex + 1 : newIndex, CustomFormControl);
                            }
                        }
                        else if (visualHit.Name == LEFT_DROP_AREA)
                        {
                            // Left in a column means placing side by side, so a row is needed; in
                            // a row it is a plain reorder, like Top in a column.
                            if (!isHorizontal)
                            {
                                // Here the dissolve case also requires the parent to be a
                                // CustomFormContainerViewModel.
                                if (CustomFormContainer is CustomFormContainerViewModel && CustomFormContainer == visualHitCustomFormContainer && CustomFormContainer.AssignedControls.Count == 2)
                                {
                                    if (CustomFormContainer.AssignedControls.IndexOf(CustomFormControl) == 1)
                                    {
                                        CustomFormContainer.AssignedControls.Move(1, 0);
                                    }
                                    var containerCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, CustomFormContainer);
                                    var oldContainerContainerIndex = containerCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex, CustomFormContainer.AssignedControls[0]);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex + 1, CustomFormContainer.AssignedControls[1]);
                                }
                                else
                                {
                                    // The new container keeps Orientation's zero value,
                                    // Horizontal, so it forms a row holding [dragged, target].
                                    var layoutContainer = CustomFormContainerViewModel.Create();
                                    visualHitCustomFormContainer.AssignedControls.Insert(newIndex, layoutContainer);
                                    layoutContainer.AssignedControls.Add(CustomFormControl);
                                    layoutContainer.AssignedControls.Add((CustomFormControlViewModel)visualHit.DataContext);
                                    CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                    visualHitCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)visualHit.DataContext);
                                }
                            }
                            else
                            {
                                CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                visualHitCustomFormContainer.AssignedControls.Insert(oldIndex > newIndex || CustomFormContainer != visualHitCustomFormContainer ? newIndex : newIndex - 1, CustomFormControl);
                            }
                        }
                        else if (visualHit.Name == RIGHT_DROP_AREA)
                        {
                            // Right mirrors Left: the dragged item ends after the target, in a
                            // dissolved pair or in a new row holding [target, dragged].
                            if (!isHorizontal)
                            {
                                if (CustomFormContainer is CustomFormContainerViewModel && CustomFormContainer == visualHitCustomFormContainer && CustomFormContainer.AssignedControls.Count == 2)
                                {
                                    if (CustomFormContainer.AssignedControls.IndexOf(CustomFormControl) == 0)
                                    {
                                        CustomFormContainer.AssignedControls.Move(0, 1);
                                    }
                                    ICustomForm containerCustomFormContainer = CustomFormViewModel.GetCustomFormContainer(CustomFormViewModel, CustomFormContainer);
                                    int oldContainerContainerIndex = containerCustomFormContainer.AssignedControls.IndexOf((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)CustomFormContainer);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex, CustomFormContainer.AssignedControls[0]);
                                    containerCustomFormContainer.AssignedControls.Insert(oldContainerContainerIndex + 1, CustomFormContainer.AssignedControls[1]);
                                }
                                else
                                {
                                    var layoutContainer = CustomFormContainerViewModel.Create();
                                    visualHitCustomFormContainer.AssignedControls.Insert(newIndex, layoutContainer);
                                    layoutContainer.AssignedControls.Add((CustomFormControlViewModel)visualHit.DataContext);
                                    layoutContainer.AssignedControls.Add(CustomFormControl);
                                    CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                    visualHitCustomFormContainer.AssignedControls.Remove((CustomFormControlViewModel)visualHit.DataContext);
                                }
                            }
                            else
                            {
                                CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                                visualHitCustomFormContainer.AssignedControls.Insert(oldIndex > newIndex || CustomFormContainer != visualHitCustomFormContainer ? newIndex + 1 : newIndex, CustomFormControl);
                            }
                        }
                        else if (visualHit.Name == CENTER_DROP_AREA)
                        {
                            // Center nests the dragged item at the end of the hovered item's own
                            // children; the hovered item's view model must implement ICustomForm
                            // or the cast throws.
                            CustomFormContainer.AssignedControls.Remove(CustomFormControl);
                            ((ICustomForm)visualHit.DataContext).AssignedControls.Add(CustomFormControl);
                        }
                        // The dragged item's former parent, which may now hold fewer items or have
                        // been taken out of its own parent, is handed to the form view model for
                        // cleanup.
                        CustomFormViewModel.RemoveUnusedContainers(CustomFormContainer);                        
                        CustomFormViewModel.SetSharedGroupSize(CustomFormViewModel, 100);
                        // Only one drop is applied per release.
                        break;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Decides whether a hovered drop area would be meaningless; Dragging and EndDrag both call
        /// it so the preview and the drop agree. Returns true for a group box dropped inside itself
        /// and for drops that would leave the order unchanged.
        /// </summary>
        private bool SkipDropArea(Border visualHit, ICustomForm visualHitCustomFormContainer, int oldIndex, int newIndex, bool isHorizontal)
        {
            // A group box cannot go into its own subtree: looking up the target's parent with the
            // dragged group box as the search root finds one only when the target is nested in it.
            if (CustomFormControl is CustomFormGroupBoxViewModel && CustomFormViewModel.GetCustomFormContainer(CustomFormControl, (CustomFormControlViewModel)visualHit.DataContext) != null)
            {
                return true;
            }
            // Edges that insert before the target along the list's own direction: if the target
            // directly follows the dragged item, the item would land back where it was. Example:
            // column [A, B], A onto B's top gives newIndex - 1 = 0.
            if (visualHit.Name == TOP_DROP_AREA && !isHorizontal || visualHit.Name == LEFT_DROP_AREA & isHorizontal)
            {
                if (CustomFormContainer == visualHitCustomFormContainer && oldIndex + 1 == newIndex)
                {
                    return true;
                }
            }
            // Mirror case: inserting after the item directly before the dragged one changes
            // nothing, e.g. column [A, B], B onto A's bottom inserts at 1 again.
            if (visualHit.Name == BOTTOM_DROP_AREA && !isHorizontal || visualHit.Name == RIGHT_DROP_AREA & isHorizontal)
            {
                if (CustomFormContainer == visualHitCustomFormContainer && oldIndex - 1 == newIndex)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Captures the size at the start of a resize for the handlers below.
        /// </summary>
        protected void StartResize(object sender, DragStartedEventArgs e)
        {
            OrignalWidth = (int)Math.Round(ActualWidth);
            OrignalHeight = (int)Math.Round(ActualHeight);
        }
        protected void TopResize(object sender, DragDeltaEventArgs e)
        {
            // Dragging up gives a negative VerticalChange, which grows the height. Example with
            // Top alignment and a start height of 100: a change of -30 gives 130, a change of +95
            // gives 5, clamped to 20.
            var currentHeight = Math.Round((CustomFormControl.VerticalAlignment == VerticalAlignment.Top ? OrignalHeight : ActualHeight) - e.VerticalChange);
            Height = currentHeight > MINIMUM_SIZE ? currentHeight : MINIMUM_SIZE;
            e.Handled = true;
        }
        protected void BottomResize(object sender, DragDeltaEventArgs e)
        {
            // Same scheme for the bottom edge, adding the change; the start height is used only
            // when the item is Bottom-aligned.
            var currentHeight = Math.Round((CustomFormControl.VerticalAlignment == VerticalAlignment.Bottom ? OrignalHeight : ActualHeight) + e.VerticalChange);
            Height = currentHeight > MINIMUM_SIZE ? currentHeight : MINIMUM_SIZE;
            e.Handled = true;
        }
        protected void LeftResize(object sender, DragDeltaEventArgs e)
        {
            // Horizontal counterpart of TopResize on Width, using the start width when
            // Left-aligned; RightResize mirrors it for the right edge and Right alignment.
            var currentWidth = Math.Round((CustomFormControl.HorizontalAlignment == HorizontalAlignment.Left ? OrignalWidth : ActualWidth) - e.HorizontalChange);
            Width = currentWidth > MINIMUM_SIZE ? currentWidth : MINIMUM_SIZE;
            e.Handled = true;
        }
        protected void RightResize(object sender, DragDeltaEventArgs e)
        {
            var currentWidth = Math.Round((CustomFormControl.HorizontalAlignment == HorizontalAlignment.Right ? OrignalWidth : ActualWidth) + e.HorizontalChange);
            Width = currentWidth > MINIMUM_SIZE ? currentWidth : MINIMUM_SIZE;
            e.Handled = true;
        }
        /// <summary>
        /// Only marks the completed drag handled, so it does not bubble on to ancestor handlers.
        /// </summary>
        protected void EndResize(object sender, DragCompletedEventArgs e)
        {            
            e.Handled = true;
        }

        /// <summary>
        /// Hides drop areas by opacity, not visibility, so they stay hit-testable for
        /// GetVisualHits; the dragged item's own areas are left untouched.
        /// </summary>
        private void UnselectDropArea()
        {
            foreach (var visualHit in GlobalContext.FindVisualChildren<Border>(RootContainer).Where(x => DROP_AREAS.Contains(x.Name) && x.DataContext != CustomFormControl))
            {
                visualHit.Opacity = 0;
            }
        }

        /// <summary>
        /// Collects every visual under the mouse within RootContainer, topmost first; the null
        /// filter prunes nothing and returning Continue keeps the test going past the first hit, so
        /// drop areas under other visuals are found too.
        /// </summary>
        private void GetVisualHits()
        {
            VisualHits.Clear();
            VisualTreeHelper.HitTest(
                RootContainer,
                null,
                new HitTestResultCallback((hitTestResult) =>
                {
                    VisualHits.Add(hitTestResult.VisualHit);

                    return HitTestResultBehavior.Continue;
                }),
                new PointHitTestParameters(Mouse.GetPosition(RootContainer)));
        }
    }
}
