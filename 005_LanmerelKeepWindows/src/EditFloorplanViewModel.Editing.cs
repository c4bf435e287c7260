/*
 * Editing commands for the floorplan document: placing, relinking, re-iconing and removing canvas
 * items, zooming, applying default icon settings, and gating save and delete. Most commands open a
 * modal picker (SearchViewModel, FloorplanCustomImageViewModel, FloorplanSettingsViewModel or an
 * input dialog) and change state only when it reports Ok. Placed items all live in the shared
 * FloorplanItems collection. A hardware item's presence on the canvas is mirrored by the IsAdded
 * flag of its entry in Hardware, which SetHardware rebuilds from the per-type lists. Settings
 * writes the per-type ImageInfo records and DirtyDefaultFloorplanItemImages, and CanSave and
 * CanSaveClose count the latter as an unsaved change.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class EditFloorplanViewModel : DocumentViewModel<FloorplanInfo>
    {
        #region Floorplan

        public void AddFloorplanLink()
        {
            // The floorplan being edited (Key) is filtered out, so a link can only target another
            // floorplan. Each candidate is wrapped in a BaseViewModel for the search list.
            var viewModel = SearchViewModel.ShowDialog(typeof(FloorplanInfo), Resources.Floorplan, Floorplans.Where(x => x.Key != Key).Select(x => new BaseViewModel<FloorplanInfo>(x)));

            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                // The link starts from an empty FloorplanItemInfo. If ItemKey matches no
                // floorplan, SingleOrDefault gives null and the ?. leaves CommonName null instead
                // of throwing. Two floorplans sharing the key would make SingleOrDefault throw.
                var item = FloorplanLinkItemViewModel.Create(new FloorplanItemInfo());
                item.FloorplanLink = Floorplans.SingleOrDefault(x => x.Key == viewModel.ItemKey);
                item.CommonName = item.FloorplanLink?.CommonName;
                // The "Floorplan Link" type string is the same one ResetDefaultIcon uses, so a new
                // link and a reset link get the same default picture.
                item.Image = GetDefaultFloorplanItemImage("Floorplan Link");
                FloorplanItems.Add(item);
            }
        }

        public void GoToFloorplan(FloorplanLinkItemViewModel floorplanLink)
        {
            if (floorplanLink?.FloorplanLink != null)
            {
                // An item with no target does nothing. The view model is passed as a factory
                // lambda, so the target document is only built when the request is handled; Key
                // identifies which document to show.
                Messenger.Default.Send(new ShowDocumentRequest { Key = floorplanLink.FloorplanLink.Key, ViewModelFactory = async () => await Create(Folder, floorplanLink.FloorplanLink) });
            }
        }

        public void OpenFloorplanLink(FloorplanLinkItemViewModel floorplanLink)
        {
            // An item without its own Key is left untouched and no picker is shown.
            if (floorplanLink.Key == null)
            {
                return;
            }

            // The current target's key is passed so the picker opens with it preselected.
            var viewModel = SearchViewModel.ShowDialog(typeof(FloorplanInfo), Resources.Floorplan, Floorplans.Where(x => x.Key != Key).Select(x => new BaseViewModel<FloorplanInfo>(x)), floorplanLink.FloorplanLink?.Key);

            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                floorplanLink.FloorplanLink = Floorplans.SingleOrDefault(x => x.Key == viewModel.ItemKey);
                floorplanLink.CommonName = floorplanLink.FloorplanLink?.CommonName;

                // Keeps the stored "FloorplanLink" object link's CommonName in step with the newly
                // chosen target. Any guards the Single call, which would throw on no match; Single
                // still throws if two such links exist.
                if (floorplanLink.Item.ObjectLinks.Any(x => x.Relation == "FloorplanLink"))
                {
                    floorplanLink.Item.ObjectLinks.Single(x => x.Relation == "FloorplanLink").CommonName = floorplanLink.CommonName;
                }

                // Tooltip is raised by hand after the target and name change so that bound views
                // refresh it.
                floorplanLink.RaisePropertyChanged(x => x.Tooltip);
            }
        }

        #endregion

        #region Hardware

        public void EditHardwareImage(IDragResize floorplanItem)
        {
            // Every branch below reads the same dialog result. An item of an IDragResize type not
            // listed here is left unchanged even when the dialog returns Ok.
            var viewmodel = FloorplanCustomImageViewModel.ShowDialog(CustomIcons, CustomIconsImages, Item, false);

            if (viewmodel.ButtonResult == PromptButtons.Ok)
            {
                if (floorplanItem is FloorplanHardwareItemViewModel)
                {
                    var item = floorplanItem as FloorplanHardwareItemViewModel;

                    // Selected is used directly as an index into Images, so it must be in range or
                    // the indexer throws.
                    var customIcon = viewmodel.Images[viewmodel.Selected];

                    // The icon container is the library image whose Key equals the LinkedObjectKey
                    // of the icon's "Generic" object link. If there is no such link, the key is
                    // null and only a library image with a null Key could match. SingleOrDefault
                    // throws on duplicates.
                    item.IconContainer = viewmodel.LibraryImages.SingleOrDefault(y => y.Key == customIcon.ObjectLinks.SingleOrDefault(x => x.Relation == "Generic")?.LinkedObjectKey);
                    item.Image = customIcon.Image;
                }
                else if (floorplanItem is FloorplanLinkItemViewModel)
                {
                    var item = floorplanItem as FloorplanLinkItemViewModel;
                    
                    var customIcon = viewmodel.Images[viewmodel.Selected];

                    item.IconContainer = viewmodel.LibraryImages.SingleOrDefault(y => y.Key == customIcon.ObjectLinks.SingleOrDefault(x => x.Relation == "Generic")?.LinkedObjectKey);
                    item.Image = customIcon.Image;
                }
                else if (floorplanItem is FloorplanProcedureItemViewModel)
                {
                    var item = floorplanItem as FloorplanProcedureItemViewModel;
                    
                    var customIcon = viewmodel.Images[viewmodel.Selected];

                    item.IconContainer = viewmodel.LibraryImages.SingleOrDefault(y => y.Key == customIcon.ObjectLinks.SingleOrDefault(x => x.Relation == "Generic")?.LinkedObjectKey);
                    item.Image = customIcon.Image;
                }
            }
        }

        public void ResetDefaultIcon(IDragResize floorplanItem)
        {
            // Each branch clears the custom container and restores the default picture for its
            // type string. A hardware item uses its own HardwareType, for example "Camera" as
            // assigned in AddHardware.
            if (floorplanItem is FloorplanHardwareItemViewModel)
            {
                var item = floorplanItem as FloorplanHardwareItemViewModel;

                item.IconContainer = null;
                item.Image = GetDefaultFloorplanItemImage(item.HardwareType);
            }
            else if (floorplanItem is FloorplanLinkItemViewModel)
            {
                var item = floorplanItem as FloorplanLinkItemViewModel;

                item.IconContainer = null;
                item.Image = GetDefaultFloorplanItemImage("Floorplan Link");
            }
            else if (floorplanItem is FloorplanProcedureItemViewModel)
            {
                var item = floorplanItem as FloorplanProcedureItemViewModel;

                item.IconContainer = null;
                item.Image = GetDefaultFloorplanItemImage("Procedure");
            }
        }

        public void AttachItemImage(FloorplanLinkItemViewModel floorplanLink)
        {
            // The filter string pairs a display label with a semicolon-separated pattern list,
            // separated by '|'.
            var openFileDialog = new OpenFileDialog { Filter = Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp" };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The file bytes are resized first, then the rotation fix runs with the file
                    // extension. A failure in reading or processing shows an error box and leaves
                    // the previous Image in place.
                    floorplanLink.Image = GlobalContext.FixImageRotation(GlobalContext.AutoResizeImage(File.ReadAllBytes(openFileDialog.FileName)), Path.GetExtension(openFileDialog.FileName));
                }
                catch (Exception exception)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(EditFloorplanViewModel), "OpenRead"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion

        #region Notes

        public void AddNote()
        {
            // The names of notes already on the canvas are passed to GetNameWithNumber, so the new
            // note's default name can be numbered against them.
            FloorplanItems.Add(FloorplanLabelItemViewModel.Create(new FloorplanLabelItemInfo { CommonName = GlobalContext.GetNameWithNumber(Resources.New_Note, FloorplanItems.OfType<FloorplanLabelItemViewModel>().Select(x => x.CommonName)) }));
        }

        #endregion

        #region Procedure

        public void AddProcedure()
        {
            // Unlike floorplan links, the whole Procedures list is offered with nothing excluded.
            var viewModel = SearchViewModel.ShowDialog(typeof(HgProcedureInfo), Resources.Procedure, Procedures.Select(x => new BaseViewModel<HgProcedureInfo>(x)));

            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                var item = FloorplanProcedureItemViewModel.Create(new FloorplanItemInfo());
                item.Procedure = Procedures.SingleOrDefault(x => x.Key == viewModel.ItemKey);
                item.Image = GetDefaultFloorplanItemImage("Procedure");
                item.CommonName = item.Procedure?.CommonName;
                FloorplanItems.Add(item);
            }
        }

        /// <summary>
        /// Follows the same steps as OpenFloorplanLink, but with no Key guard: the picker opens for
        /// any item.
        /// </summary>
        public void OpenProcedure(FloorplanProcedureItemViewModel floorplanProcedure)
        {
            var viewModel = SearchViewModel.ShowDialog(typeof(HgProcedureInfo), Resources.Procedure, Procedures.Select(x => new BaseViewModel<HgProcedureInfo>(x)), floorplanProcedure.Procedure?.Key);

            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                floorplanProcedure.Procedure = Procedures.SingleOrDefault(x => x.Key == viewModel.ItemKey);
                floorplanProcedure.CommonName = floorplanProcedure.Procedure?.CommonName;

                // Keeps the "Procedure" object link's name in step with the chosen procedure.
                // Single throws if more than one such link exists.
                if (floorplanProcedure.Item.ObjectLinks.Any(x => x.Relation == "Procedure"))
                {
                    floorplanProcedure.Item.ObjectLinks.Single(x => x.Relation == "Procedure").CommonName = floorplanProcedure.CommonName;
                }

                floorplanProcedure.RaisePropertyChanged(x => x.Tooltip);
            }
        }

        #endregion

        public void OpenNote(FloorplanLabelItemViewModel floorplanLabel)
        {
            // The dialog starts with the current name filled in.
            InputDialogViewModel<RenameModel> viewmodel = InputDialogViewModel<RenameModel>.ShowDialog(floorplanLabel.CommonName,
                new RenameModel { DisplayName = floorplanLabel.CommonName }, false);

            // The answer arrives through CallBack, not as a return value. The name changes only on
            // Ok with non-blank text, so clearing the field keeps the old name.
            viewmodel.CallBack = result =>
            {
                if (result == PromptButtons.Ok && !string.IsNullOrWhiteSpace(viewmodel.Model.DisplayName))
                {
                    floorplanLabel.CommonName = viewmodel.Model.DisplayName;
                }
            };
        }

        public void DeleteItem(IDragResize floorplanItem)
        {
            // A null argument falls back to the current SelectedItem. If both are null, nothing
            // happens.
            if (floorplanItem == null)
            {
                floorplanItem = SelectedItem;
            }

            if (floorplanItem != null)
            {
                FloorplanItems.Remove(floorplanItem);

                // For a hardware item, the matching Hardware entry is found by key. For any other
                // item type the predicate is false for every entry, so the result is null.
                // SingleOrDefault throws if two entries share the key.
                var item = Hardware.SingleOrDefault(x => floorplanItem is FloorplanHardwareItemViewModel && x.Key == ((FloorplanHardwareItemViewModel)floorplanItem).Hardware?.Key);

                if (item != null)
                {
                    // Clearing IsAdded lets the hardware be placed again from the list.
                    item.IsAdded = false;
                }
            }
        }

        private void SetHardware()
        {
            // A ToList snapshot is iterated because removing from the collection while enumerating
            // it would throw. Entries are removed one by one, so the same collection instance is
            // kept.
            foreach (var item in Hardware.ToList())
            {
                Hardware.Remove(item);
            }

            // The order of concatenation sets the order of the combined list: readers, Engage
            // readers, inputs, outputs, cameras, areas, points, intrusion outputs, then stations.
            foreach (var item in Readers.Concat(EngageReaders).Concat(Inputs).Concat(Outputs).Concat(Cameras).Concat(Areas).Concat(Points).Concat(IntrusionOutputs).Concat(Stations))
            {
                Hardware.Add(item);
            }
        }

        public void FilterHardware()
        {

        }

        public void AddHardware(HardwareItemViewModel hardware)
        {
            // Marks the entry as placed before the canvas item is built.
            hardware.IsAdded = true;

            // Maps the model type to the type string that becomes HardwareType and selects the
            // default image. For example, EngageReaderInfo gives "Reader", and a GenericInfo whose
            // TypeName is "ZenitelStationInfo" gives "Station". Any other type gives null.
            var hardwareType =
                hardware.Item is DorveviaReaderInfo || hardware.Item is EngageReaderInfo ? "Reader" :
                hardware.Item is DorveviaInputInfo ? "Input" :
                hardware.Item is DorveviaOutputInfo ? "Output" :
                hardware.Item is CameraInfo ? "Camera" :
                hardware.Item is BoschAreaInfo ? "Area" :
                hardware.Item is BoschPointInfo ? "Point" :
                hardware.Item is BoschOutputInfo ? "Intrusion Output" :
                hardware.Item is GenericInfo && ((GenericInfo)hardware.Item).TypeName == "ZenitelStationInfo" ? "Station" :
                null;

            var item = FloorplanHardwareItemViewModel.Create(new FloorplanHardwareItemInfo { CommonName = hardware.CommonName, HardwareType = hardwareType });

            item.Hardware = hardware.Item;
            item.Image = GetDefaultFloorplanItemImage(hardwareType);

            FloorplanItems.Add(item);
        }

        public void DeleteHardware(HardwareItemViewModel hardware)
        {
            // Finds the placed item by hardware key. If the hardware is not on the canvas, nothing
            // changes and IsAdded keeps its value. A second placed copy would make SingleOrDefault
            // throw.
            var item = FloorplanItems.OfType<FloorplanHardwareItemViewModel>().SingleOrDefault(x => x.Hardware?.Key == hardware.Item.Key);

            if (item != null)
            {
                hardware.IsAdded = false;
                FloorplanItems.Remove(item);
            }
        }

        #region Zoom

        public void ZoomIn()
        {
            // Steps by 0.1 with a cap of 2. Example: 1.9 becomes 2.0, while a value above 1.9 such
            // as 1.95 snaps to exactly 2. Repeated additions of .1 can produce values like
            // 1.9000000000000001, which also take the snap branch.
            if (Zoom <= 1.9)
            {
                Zoom += .1;
            }
            else
            {
                Zoom = 2;
            }
        }

        public void ZoomOut()
        {
            // Steps down by 0.1 with a floor of 0.1. Example: 0.2 becomes about 0.1, and anything
            // below 0.2 is set to exactly 0.1.
            if (Zoom >= 0.2)
            {
                Zoom -= .1;
            }
            else
            {
                Zoom = .1;
            }
        }

        public void ResetZoom()
        {
            Zoom = 1;
        }

        #endregion

        #region Settings

        public void Settings()
        {
            var viewModel = FloorplanSettingsViewModel.ShowDialog(this);

            // On Ok, each of the ten default icon types is handled the same way: an existing
            // ImageInfo is updated in place, otherwise a new one is created with its Category
            // label.
            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                if (ReaderImageItem == null)
                {
                    ReaderImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.ReaderImage, Category = "Reader Image" };
                }
                else
                {
                    ReaderImageItem.Image = viewModel.ReaderImage;
                }

                if (InputImageItem == null)
                {
                    InputImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.InputImage, Category = "Input Image" };
                }
                else
                {
                    InputImageItem.Image = viewModel.InputImage;
                }

                if (OutputImageItem == null)
                {
                    OutputImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.OutputImage, Category = "Output Image" };
                }
                else
                {
                    OutputImageItem.Image = viewModel.OutputImage;
                }

                if (CameraImageItem == null)
                {
                    CameraImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.CameraImage, Category = "Camera Image" };
                }
                else
                {
                    CameraImageItem.Image = viewModel.CameraImage;
                }

                if (AreaImageItem == null)
                {
                    AreaImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.AreaImage, Category = "Area Image" };
                }
                else
                {
                    AreaImageItem.Image = viewModel.AreaImage;
                }

                if (PointImageItem == null)
                {
                    PointImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.PointImage, Category = "Point Image" };
                }
                else
                {
                    PointImageItem.Image = viewModel.PointImage;
                }

                if (IntrusionOutputImageItem == null)
                {
                    IntrusionOutputImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.IntrusionOutputImage, Category = "Intrusion Output Image" };
                }
                else
                {
                    IntrusionOutputImageItem.Image = viewModel.IntrusionOutputImage;
                }

                if (StationImageItem == null)
                {
                    StationImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.StationImage, Category = "Station Image" };
                }
                else
                {
                    StationImageItem.Image = viewModel.StationImage;
                }

                if (FloorplanLinkImageItem == null)
                {
                    FloorplanLinkImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.FloorplanLinkImage, Category = "Floorplan Link Image" };
                }
                else
                {
                    FloorplanLinkImageItem.Image = viewModel.FloorplanLinkImage;
                }

                if (ProcedureImageItem == null)
                {
                    ProcedureImageItem = new Lanmerel.Keep.WebApi.Model.ImageInfo { Image = viewModel.ProcedureImage, Category = "Procedure Image" };
                }
                else
                {
                    ProcedureImageItem.Image = viewModel.ProcedureImage;
                }

                // Copying the dirty set from the dialog is what lets CanSave see icon-only
                // changes. SetFloorPlanIcons then applies the new defaults.
                DirtyDefaultFloorplanItemImages = viewModel.DirtyDefaultFloorplanItemImages;
                SetFloorPlanIcons();
            }
            else if (viewModel.ButtonResult == PromptButtons.No)
            {
                // A No result opens the custom icon library instead, passing the dialog's
                // AddIconToLibrary value. The result of that second dialog is not used here.
                FloorplanCustomImageViewModel.ShowDialog(CustomIcons, CustomIconsImages, Item, viewModel.AddIconToLibrary);
            }
        }

        #endregion

        #region BaseDocument

        /// <summary>
        /// Saves through SaveItem (EditFloorplanViewModel.Saving.cs); IsSaving is cleared in every case.
        /// </summary>
        public override async Task Saving()
        {
            await SaveItem();
            IsSaving = false;
        }

        public override bool CanSave()
        {
            // Enabled when there is a change to save (fields, tags, change trackers or default
            // images), no save or delete is running, and the user has the right permission. Create
            // permission is needed while Key is null (a new floorplan), update permission once it
            // has a Key.
            return (IsDirty || IsTagsDirty || ChangeTrackers.Any() || DirtyDefaultFloorplanItemImages.Any()) && !IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("Floorplan")) || (Key != null && GlobalContext.HasUpdatePermission("Floorplan")));
        }

        public override bool CanSaveClose()
        {
            // Uses exactly the same condition as CanSave.
            return (IsDirty || IsTagsDirty || ChangeTrackers.Any() || DirtyDefaultFloorplanItemImages.Any()) && !IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("Floorplan")) || (Key != null && GlobalContext.HasUpdatePermission("Floorplan")));
        }

        public override void Delete(Action action)
        {
            // The incoming action is replaced by this delete routine before it reaches
            // base.Delete.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteFloorplanAsync(Item);

                    // On success, a RefreshRequired naming the folder, the type and the key is
                    // sent so that listeners can reload, and then the document closes. On failure,
                    // the error is shown and the document stays open.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(FloorplanInfo), ItemKey = Item.Key });

                    Close();
                }
                catch (Exception exception)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(EditFloorplanViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        #endregion
    }
}
