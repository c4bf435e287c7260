using Lanmerel.Keep.Windows.Contracts;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
        private void BadgeTypeFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If BarcodeFields field have been changed, updating the Image
            if (e.PropertyName == "Value")
            {
                ((BadgeTypeBarcodeFieldViewModel)sender).Image = GlobalContext.GenerateBarcode(((BadgeTypeBarcodeFieldViewModel)sender).BarcodeSymbology, ((BadgeTypeBarcodeFieldViewModel)sender).Value, Expressions);
            }
        }

        public void AddIdentification(string photoCategory)
        {
            // Create an IdPhoto field
            var identificationField = BadgeTypeIdPhotoFieldViewModel.Create(new BadgeTypeIdPhotoFieldInfo());

            identificationField.CommonName = GlobalContext.GetNameWithNumber(photoCategory,
                BadgeTypeFields.OfType<BadgeTypeIdPhotoFieldViewModel>().Select(x => x.CommonName));
            identificationField.BadgeSide = IsBack ? BadgeSides.Back : BadgeSides.Front;
            identificationField.BadgeTypeOrientation = IsBack ? BackOrientation : FrontOrientation;
            identificationField.PhotoCategory = photoCategory;
            identificationField.Image = GetIdentificationImage(photoCategory);
            // Photos get a 71x100 portrait box and signatures get a 100x71 landscape box.
            identificationField.Width = photoCategory == "Photo" ? 71 : 100;
            identificationField.Height = photoCategory == "Photo" ? 100 : 71;
            identificationField.Opacity = 1d;

            // Add the Id Photo field
            BadgeTypeFields.Add(identificationField);
        }

        private byte[] GetIdentificationImage(string photoCategory)
        {
            switch (photoCategory)
            {
                // Falls back to the packaged placeholder image when no photo or signature is
                // loaded. Any other category gets no image.
                case "Photo": return IdPhoto ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
                case "Signature": return Signature ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/signature.png"));
                default: return null;
            }
        }

        public void DeleteField()
        {
            if (SelectedItem is IDragResize selectedItem)
            {
                BadgeTypeFields.Remove(selectedItem);
                selectedItem = null;
            }
        }

        public void Orientation(bool isPortrait)
        {
            // Only process orientation changing requests if its a different orientation than they are currently using on the side that is being changed
            if (isPortrait != IsPortrait)
            {
                // Asks for confirmation only when the visible side has fields. An empty side
                // switches without a prompt.
                var message = FilteredBadgeTypeFields.Any()
                  ? DXMessageBox.Show(Resources.Changing_the_orientation_will_move_some_badge_fields_are_you_sure_you_want_to_continue, Resources.Change_Orientation, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel)
                  : MessageBoxResult.OK;

                if (message == MessageBoxResult.OK)
                {
                    // This must come before the loop, because SetCoordinates and SetFieldRotation
                    // read IsPortrait, Width and Height for the new orientation.
                    SetOrientation(isPortrait);
                    RaisePropertyChanged(() => IsPortrait);

                    // Updating field positions based off what the new orientation will be, this will take the current badge orientation and compare it to the new orientation to determine what the field values should be.
                    foreach (var badgeField in FilteredBadgeTypeFields.ToList())
                    {
                        // Starts from the current position. A field of any type not matched below
                        // is written back with the same X and Y.
                        var newCoordinates = new Tuple<int, int>(badgeField.X, badgeField.Y);

                        if (badgeField is BadgeTypeTextFieldViewModel badgeTypeTextField)
                        {
                            newCoordinates = SetCoordinates(newCoordinates, badgeTypeTextField.Rotation, badgeTypeTextField.Height, badgeTypeTextField.Width);
                            badgeTypeTextField.Rotation = SetFieldRotation(badgeTypeTextField.Rotation, isPortrait);
                        }
                        else if (badgeField is BadgeTypeIdPhotoFieldViewModel badgeTypeIdPhotoField)
                        {
                            newCoordinates = SetCoordinates(newCoordinates, badgeTypeIdPhotoField.Rotation, badgeTypeIdPhotoField.Height, badgeTypeIdPhotoField.Width);
                            badgeTypeIdPhotoField.Rotation = SetFieldRotation(badgeTypeIdPhotoField.Rotation, isPortrait);
                        }
                        else if (badgeField is BadgeTypeBarcodeFieldViewModel badgeTypeBarcodeField)
                        {
                            newCoordinates = SetCoordinates(newCoordinates, badgeTypeBarcodeField.Rotation, badgeTypeBarcodeField.Height, badgeTypeBarcodeField.Width);
                            badgeTypeBarcodeField.Rotation = SetFieldRotation(badgeTypeBarcodeField.Rotation, isPortrait);
                        }
                        else if (badgeField is BadgeTypeImageFieldViewModel badgeTypeImageField)
                        {
                            newCoordinates = SetCoordinates(newCoordinates, badgeTypeImageField.Rotation, badgeTypeImageField.Height, badgeTypeImageField.Width);
                            badgeTypeImageField.Rotation = SetFieldRotation(badgeTypeImageField.Rotation, isPortrait);
                        }

                        // Set final the X and Y coordinates after determining their orientation switch and rotation value changes
                        badgeField.X = newCoordinates.Item1;
                        badgeField.Y = newCoordinates.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// The choice reads the IsPortrait property, which Orientation has already switched to the
        /// new value. In portrait, rotation 0 becomes 90 and any other value becomes 0. In
        /// landscape, 0 becomes 270 and any other value becomes 0.
        /// </summary>
        public int SetFieldRotation(int rotation, bool isPortrait)
        {
            if (IsPortrait)
            {
                return rotation == 0 ? 90 : 0;
            }

            return rotation == 0 ? 270 : 0;
        }

        // Setting the field x,y coordinates for the new orientation
        public Tuple<int, int> SetCoordinates(Tuple<int, int> cords, int rotation, int height, int width)
        {
            int xCoordinates;
            int yCoordinates;

            // Runs after SetOrientation, so IsPortrait already holds the new orientation and Width
            // and Height are the new card bounds. Going to portrait on a card 200 wide, a field at
            // (30, 50) with rotation 0 lands at (200 - 50, 30) = (170, 30). With a rotation of 270
            // and width 40 it lands at (50 - 40, 30) = (10, 30) instead.
            if (IsPortrait)
            {
                // The X and Y values are switched, the X value is measured from the opposite bound and the Y takes the old X
                xCoordinates = rotation > 180 && rotation < 360 ? cords.Item2 - width : (int)Width - cords.Item2;
                yCoordinates = cords.Item1;
            }
            else
            {
                // The X and Y values are switched, the X becomes the old Y and the Y value is measured from the opposite bound
                xCoordinates = cords.Item2;
                // Going to landscape on a card 300 high, a field at (30, 50) lands at (50, 300 -
                // 30) = (50, 270).
                yCoordinates = (int)Height - cords.Item1;
            }

            return new Tuple<int, int>(xCoordinates, yCoordinates);
        }

        private void SetOrientation(bool isPortrait)
        {
            IsPortrait = isPortrait;

            // Deselects the field, so no selection is left showing on the resized card.
            if (SelectedItem is IDragResize selectedItem)
            {
                selectedItem.IsSelected = false;
                selectedItem = null;
            }
            else
            {
                IsSelected = false;
            }

            // Raised so the card redraws with the bounds and styling of the new orientation.
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => Height);
            RaisePropertyChanged(() => BorderThickness);
            RaisePropertyChanged(() => BorderBrush);
            RaisePropertyChanged(() => BackgroundColor);
        }

        public void BadgeSide(bool toggleValue)
        {
            IsBack = toggleValue;
            // Side 0 is the front and side 1 is the back, matching BadgeSides.
            FilteredBadgeTypeFields = new ObservableCollection<IDragResize>(BadgeTypeFields.Where(x => (int)x.BadgeSide == (IsBack ? 1 : 0)));

            // Block field controls from changing their position while setting their alignment
            IsRefreshing = true;

            foreach (var field in FilteredBadgeTypeFields)
            {
                SetHorizontalAlignment(field);
                SetVerticalAlignment(field);
            }

            // Applies the orientation stored for the newly shown side without moving fields,
            // because the layout of that side already matches it.
            SetOrientation(IsBack ? BackOrientation == BadgeTypeOrientations.Portrait : FrontOrientation == BadgeTypeOrientations.Portrait);
            IsRefreshing = false;
        }

        public void BadgeUpdaterDocument()
        {
            // The updater works on the stored badge type, so it opens only when there are no
            // pending changes.
            if (ChangeTrackers.Any() || IsDirty)
            {
                DXMessageBox.Show(Resources.Unsaved_changes_must_be_saved_badge_type ?? "", Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                BadgeUpdaterViewModel.ShowDialog(GlobalContext.CurrentFolder, Item);
            }
        }

        public void SelectionChanged()
        {
            foreach (IDragResize field in BadgeTypeFields)
            {
                field.IsSelected = false;
            }

            if (SelectedItem is IDragResize selectedItem)
            {
                selectedItem.IsSelected = true;
            }

            // True only when the badge itself, not a field, is the selection.
            IsSelected = SelectedItem == this;
        }

        public bool CanCopy()
        {
            // Copying is offered only for a saved item with no unsaved edits and no save or delete
            // in progress.
            return Key != null && !IsSaving && !IsDeleting && !CanSave();
        }

#if OTHER_VERSION // left out: another version's Copy()/Saving() (WindowService, FolderCache, GetItems, BadgeTypeLongevity, Link/UnlinkItemsAsync exist nowhere); Save() in BadgeTypeViewModel.Saving.cs and SaveAndCopy() in BadgeTypeViewModel.SaveAndCopy.cs are this version's
        public async Task Copy()
        {
            var sharedInstanceFolder = GlobalContext.FolderCache.GetFolder(f => f.InstanceType == InstanceTypes.SharedInstance);

            // The copy holds the same Item reference as this view model and its own collection of
            // the same fields, and it is placed in the shared instance folder.
            var newItem = new BadgeTypeViewModel
            {
                Item = Item,
                Folder = sharedInstanceFolder,
                IsCopy = true,
                CommonName = $"Copy of {CommonName}",
                BackOrientation = BackOrientation,
                BadgeTypeFields = new ObservableCollection<IDragResize>(BadgeTypeFields),
                FrontOrientation = FrontOrientation,
                IsPortrait = IsPortrait
            };

            var parameters = new Dictionary<string, object>
            {
                { WindowService.ViewModelParamKey, newItem },
                { WindowService.ParentViewModelParamKey, Parent },
                { WindowService.ParentKeyParamKey, GlobalContext.ApplicationInfo.DevelopmentFolderKey },
                { WindowService.FolderParamKey, sharedInstanceFolder },
                { WindowService.LoadDataFuncParamKey, new Func < Task <PanelViewModel>> (async () => await Create(Folder, Item)) },
            };

            await Create(sharedInstanceFolder, parameters);
        }

        public override async Task Saving()
        {
            var badgeType = new BadgeTypeInfo
            {
                BadgeTypeLongevity = new BadgeTypeLongevity
                {
                    Expires = Years != 0 || Days != 0,
                    Years = Years,
                    Days = Days,
                },
                BorderThickness = BorderThickness,
                BorderColor = BorderBrush.ToString(),
                BackgroundColor = BackgroundColor.ToString(),
                FrontOrientation = FrontOrientation,
                BackOrientation = BackOrientation,
                BadgeTypeFields = BadgeTypeFields.OfType<BadgeTypeField>().ToList(),
                SpotCardSettingsKey = SpotCardSettingsInfoKey ?? "me00000000000",
                MessageTemplateKey = MessageTemplateKey ?? "me00000000000",
            };

            await SaveBadgeType(badgeType);
            // This will ensure that batch assignments get the updated Badge Types. Batch Assignments do not store a reference to the 
            // Badge Type, just the badge type key
            var sharedInstanceFolder = GlobalContext.FolderCache.GetFolder(f => f.InstanceType == InstanceTypes.SharedInstance);
            // The list is fetched after the save, so it holds the version just written.
            var sharedInstanceBadgeTypes = (await GetItems(sharedInstanceFolder, new BadgeTypeFilter()))
                .Cast<BadgeTypeInfo>();

            foreach (var batchAssignmentItem in BatchAssignments.Where(x => x.IsSelected))
            {
                // Only selected batch assignments that are folders under this item are linked.
                var folder = (await GetItems(Item, new FolderFilter())).Cast<FolderInfo>().SingleOrDefault(f => f.Key == batchAssignmentItem.Key);

                if (folder != null)
                {
                    // Getting the lasted version of this badgetype
                    var latestBadgeType = sharedInstanceBadgeTypes.SingleOrDefault(x => x.Key == badgeType.Key);

                    if (latestBadgeType != null)
                    {
                        // This ensures that ONLY the badgetype we are currently editing will be assigned to all the assigned batch assignment items
                        var previousBadgeType = (await GetItems(folder, new BadgeTypeFilter())).SingleOrDefault(x => x.Key == badgeType.Key);

                        // The old link is removed first, so the folder ends up linked to the
                        // latest version only once.
                        if (previousBadgeType != null)
                        {
                            await GlobalContext.Client.UnlinkItemsAsync((BaseInfo)previousBadgeType, folder);
                        }

                        // This runs even when the folder had no earlier link, so newly selected
                        // assignments get linked too.
                        await GlobalContext.Client.LinkItemsAsync((BaseInfo)latestBadgeType, folder);
                    }
                }
            }
        }

#endif
        public override void Delete(Action action)
        {
            // The action passed in is replaced by this delete routine.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteBadgeTypeAsync(Item);
                    MessengerExtensions.Send(Messenger.Default, new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(BadgeTypeInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception exception)
                {
                    // On failure the error is shown and the window stays open.
                    DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(BadgeTypeViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            // Validation runs only while submitting, so the validated properties are raised here
            // to make bindings query errors again.
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => Years);
                RaisePropertyChanged(() => Days);
            }
        }

        /// <summary>
        /// Returns only the first failing rule. Returns null when nothing fails or when not
        /// submitting.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(CommonName)) && IsSubmitting)
            {
                if (string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            if ((propertyName == null || propertyName == nameof(Years)) && IsSubmitting)
            {
                if (Years < 0)
                {
                    return new[] { Resources.Please_enter_a_non_negative_number };
                }
            }

            if ((propertyName == null || propertyName == nameof(Days)) && IsSubmitting)
            {
                if (Days < 0)
                {
                    return new[] { Resources.Please_enter_a_non_negative_number };
                }
            }

            if ((propertyName == null || propertyName == nameof(Days)) && IsSubmitting)
            {
                // 365 itself is accepted. Only larger values fail.
                if (Days > 365)
                {
                    return new[] { Resources.Please_enter_a_value_that_is_less_than_365 };
                }
            }

            return null;
        }

        /// <summary>
        /// Asking with a null name checks every rule at once.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
