/*
 * Loads, creates and positions the fields shown on a badge type's design surface.
 * LoadBadgeTypeFields fetches the field records from the server. It wraps each record in a view
 * model chosen by its runtime type and gives unnamed fields a numbered default name. It then
 * derives each field's orientation and alignment and builds FilteredBadgeTypeFields for the side
 * being shown. CollectionChanged keeps FilteredBadgeTypeFields in step with Add and Remove
 * notifications, and converts between a field's X/Y and its alignment in both directions using the
 * badge Width and Height. The Add commands build new fields with default sizes on the current side
 * and put them into BadgeTypeFields.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.Native;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Ribbon;
using QRCoder;
using System.Collections.Specialized;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Drawing;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Appends to BadgeTypeFields without clearing it first, then replaces
        /// FilteredBadgeTypeFields with a new collection built from the result.
        /// </summary>
        public async Task LoadBadgeTypeFields()
        {
            try
            {
                // A badge type with no Key has nothing stored yet, and a user without read
                // permission on BadgeTypeField gets no fields. In both cases only the filtered
                // collection below is rebuilt.
                if (Item.Key != null && GlobalContext.HasReadPermission(new[] { "BadgeTypeField" }))
                {
                    var badgeTypeFields = await GlobalContext.Client.GetBadgeTypeFieldsAsync(Item);

                    foreach (var badgeTypeField in badgeTypeFields)
                    {
                        try
                        {
                            // Dispatches on the runtime type name, so a subclass with another
                            // name, or an unknown field kind, matches no case and adds nothing.
                            switch (badgeTypeField.GetType().Name)
                            {
                                case "BadgeTypeTextFieldInfo":
                                    {
                                        var badgeTypeTextField = BadgeTypeTextFieldViewModel.Create((BadgeTypeTextFieldInfo)badgeTypeField);
                                        // A blank name is replaced by one generated from the Text
                                        // resource and the names of all text records in this
                                        // fetch. Non-blank names are kept unchanged.
                                        badgeTypeTextField.CommonName = !string.IsNullOrWhiteSpace(badgeTypeTextField.CommonName) ? badgeTypeTextField.CommonName : GlobalContext.GetNameWithNumber(Lanmerel.Keep.Windows.Properties.Resources.Text, from x in badgeTypeFields.OfType<BadgeTypeTextFieldInfo>() select x.CommonName);

                                        BadgeTypeFields.Add(badgeTypeTextField);
                                    }
                                    break;
                                case "BadgeTypeImageFieldInfo":
                                    {
                                        var badgeTypeImageField = BadgeTypeImageFieldViewModel.Create((BadgeTypeImageFieldInfo)badgeTypeField);
                                        badgeTypeImageField.CommonName = !string.IsNullOrWhiteSpace(badgeTypeImageField.CommonName) ? badgeTypeImageField.CommonName : GlobalContext.GetNameWithNumber(Lanmerel.Keep.Windows.Properties.Resources.Image, from x in badgeTypeFields.OfType<BadgeTypeImageFieldInfo>() select x.CommonName);

                                        // Image fields need a second awaited request per field to
                                        // fetch the picture stored under the "Image" category.
                                        badgeTypeImageField.Image = await GlobalContext.Client.GetImageByCategoryAsync(badgeTypeField, "Image");

                                        BadgeTypeFields.Add(badgeTypeImageField);
                                    }
                                    break;
                                case "BadgeTypeBarcodeFieldInfo":
                                    {
                                        var badgeTypeBarcodeField = BadgeTypeBarcodeFieldViewModel.Create((BadgeTypeBarcodeFieldInfo)badgeTypeField);
                                        // The base name for an unnamed barcode comes from its
                                        // symbology, so numbering is worked out among all barcode
                                        // records regardless of symbology.
                                        badgeTypeBarcodeField.CommonName = !string.IsNullOrWhiteSpace(badgeTypeBarcodeField.CommonName) ? badgeTypeBarcodeField.CommonName : GlobalContext.GetNameWithNumber(GlobalContext.GetBarcodeName(badgeTypeBarcodeField.BarcodeSymbology), from x in badgeTypeFields.OfType<BadgeTypeBarcodeFieldInfo>() select x.CommonName);
                                        // The barcode picture is rendered locally from the
                                        // symbology, the stored value and Expressions rather than
                                        // fetched.
                                        badgeTypeBarcodeField.Image = GlobalContext.GenerateBarcode(badgeTypeBarcodeField.BarcodeSymbology, badgeTypeBarcodeField.Value, Expressions);
                                        // Only barcode fields are subscribed to
                                        // BadgeTypeFieldPropertyChanged, here and in AddBarcode.
                                        badgeTypeBarcodeField.PropertyChanged += BadgeTypeFieldPropertyChanged;

                                        BadgeTypeFields.Add(badgeTypeBarcodeField);
                                    }
                                    break;
                                case "BadgeTypeIdPhotoFieldInfo":
                                    {
                                        var badgeTypeIdPhotoField = BadgeTypeIdPhotoFieldViewModel.Create((BadgeTypeIdPhotoFieldInfo)badgeTypeField);
                                        badgeTypeIdPhotoField.CommonName = !string.IsNullOrWhiteSpace(badgeTypeIdPhotoField.CommonName) ? badgeTypeIdPhotoField.CommonName : GlobalContext.GetNameWithNumber(badgeTypeIdPhotoField.PhotoCategory, from x in badgeTypeFields.OfType<BadgeTypeIdPhotoFieldInfo>() select x.CommonName);
                                        // ID photo fields show an image chosen by their photo
                                        // category, and that category also serves as the base
                                        // name.
                                        badgeTypeIdPhotoField.Image = GetIdentificationImage(badgeTypeIdPhotoField.PhotoCategory);

                                        BadgeTypeFields.Add(badgeTypeIdPhotoField);
                                    }
                                    break;
                            }

                            // Single requires exactly one field with this key in BadgeTypeFields.
                            // If no case matched, or the key is already present, it throws. The
                            // catch below reports it, and the loop continues with the next record.
                            var filteredResult = BadgeTypeFields.Single(x => x.Key == badgeTypeField.Key);
                            // Orientation is not taken from the record; it is set from the badge's
                            // front or back orientation according to the field's side.
                            filteredResult.BadgeTypeOrientation = filteredResult.BadgeSide == BadgeSides.Front ? FrontOrientation : BackOrientation;

                            // Derives the alignment values from the stored X and Y so the
                            // alignment editors reflect the loaded position.
                            SetHorizontalAlignment(filteredResult);
                            SetVerticalAlignment(filteredResult);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one field is reported without stopping the rest from
                            // loading.
                            GlobalContext.HandleException(ex, "BadgeTypeViewModel", "LoadBadgeTypeFields");
                        }
                    }
                }

                // Runs even when no fetch happened. It shows only the fields whose side matches
                // IsBack.
                FilteredBadgeTypeFields = new ObservableCollection<IDragResize>(from x in BadgeTypeFields where x.BadgeSide == (IsBack ? BadgeSides.Back : BadgeSides.Front) select x);
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "BadgeTypeViewModel", "LoadBadgeTypeFields");
            }
        }

        /// <summary>
        /// Before initialization a failure is rethrown so the caller sees that loading failed.
        /// Afterwards it is only reported and BadgeTypes keeps its previous value.
        /// </summary>
        private async Task LoadBadgeTypes()
        {
            try
            {
                BadgeTypes = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "BadgeTypeViewModel", "LoadBadgeTypes");
            }
        }

        /// <summary>
        /// Receives both collection-change and property-change notifications through a single
        /// EventArgs parameter and tells them apart by type.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (e is NotifyCollectionChangedEventArgs)
            {
                if (((NotifyCollectionChangedEventArgs)e).Action == NotifyCollectionChangedAction.Add)
                {
                    // Added items are mirrored without a side check. The Add commands always put
                    // new fields on the side currently shown, so they belong in the filtered view.
                    foreach (var entity in ((NotifyCollectionChangedEventArgs)e).NewItems.OfType<IDragResize>())
                    {
                        FilteredBadgeTypeFields.Add(entity);
                    }
                }
                else if (((NotifyCollectionChangedEventArgs)e).Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var entity in ((NotifyCollectionChangedEventArgs)e).OldItems.OfType<IDragResize>())
                    {
                        FilteredBadgeTypeFields.Remove(entity);
                    }
                }

                RaisePropertyChanged(() => AvailableItems);
            }

            // Position and alignment are kept consistent both ways: a moved field gets its
            // alignment recomputed, and a chosen alignment moves the field.
            if (e as PropertyChangedEventArgs is PropertyChangedEventArgs && sender is IDragResize)
            {
                if (((PropertyChangedEventArgs)e).PropertyName == "X")
                {
                    SetHorizontalAlignment((IDragResize)sender);
                }

                if (((PropertyChangedEventArgs)e).PropertyName == "Y")
                {
                    SetVerticalAlignment((IDragResize)sender);
                }

                if (((PropertyChangedEventArgs)e).PropertyName == "HorizontalAlignment")
                {
                    // Read through dynamic because HorizontalAlignment is not part of IDragResize.
                    // A sender without a HorizontalAlignmentType value is left alone.
                    object horizontalAlignment = ((dynamic)sender).HorizontalAlignment;
                    if (horizontalAlignment is HorizontalAlignmentType)
                    {
                        switch ((HorizontalAlignmentType)horizontalAlignment)
                        {
                            case HorizontalAlignmentType.Left: ((IDragResize)sender).X = 0; break;
                            // Integer division, for example badge Width 301 and field width 101
                            // gives X = 150 - 50 = 100. SetHorizontalAlignment then checks 100 +
                            // 50 == 150 and derives Center again.
                            case HorizontalAlignmentType.Center: ((IDragResize)sender).X = (int)Width / 2 - ((IDragResize)sender).Width / 2; break;
                            // For example badge Width 300 and field width 80 gives X = 220. This
                            // lines the right edges up, and a field wider than the badge gets a
                            // negative X.
                            case HorizontalAlignmentType.Right: ((IDragResize)sender).X = (int)Width - ((IDragResize)sender).Width; break;
                        }
                    }
                }

                if (((PropertyChangedEventArgs)e).PropertyName == "VerticalAlignment")
                {
                    object verticalAlignment = ((dynamic)sender).VerticalAlignment;
                    if (verticalAlignment is VerticalAlignmentType)
                    {
                        switch ((VerticalAlignmentType)verticalAlignment)
                        {
                            case VerticalAlignmentType.Top: ((IDragResize)sender).Y = 0; break;
                            // For example badge Height 200 and field height 30 gives Y = 100 - 15
                            // = 85, which SetVerticalAlignment reads back as Center.
                            case VerticalAlignmentType.Center: ((IDragResize)sender).Y = (int)Height / 2 - ((IDragResize)sender).Height / 2; break;
                            case VerticalAlignmentType.Bottom: ((IDragResize)sender).Y = (int)Height - ((IDragResize)sender).Height; break;
                        }
                    }
                }
            }

            // Selection and renaming changes are not forwarded to the base handler. Every other
            // notification, including X, Y and alignment changes, is forwarded.
            if (!(e is PropertyChangedEventArgs) || (e is PropertyChangedEventArgs && ((PropertyChangedEventArgs)e).PropertyName != "IsSelected" && ((PropertyChangedEventArgs)e).PropertyName != "CommonName"))
            {
                base.CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// The checks run in order, so the first match wins. A field 300 wide at X 0 on a 300-wide
        /// badge is also centred and right-aligned, but it is reported as Left. Any position
        /// matching no check gets None, which makes the alignment editor show no choice.
        /// </summary>
        private void SetHorizontalAlignment(IDragResize badgeTypeField)
        {
            if (badgeTypeField.X == 0)
            {
                ((dynamic)badgeTypeField).HorizontalAlignment = HorizontalAlignmentType.Left;
            }
            else if ((badgeTypeField.X + badgeTypeField.Width / 2) == (int)Width / 2)
            {
                ((dynamic)badgeTypeField).HorizontalAlignment = HorizontalAlignmentType.Center;
            }
            else if ((badgeTypeField.X + badgeTypeField.Width) == (int)Width)
            {
                ((dynamic)badgeTypeField).HorizontalAlignment = HorizontalAlignmentType.Right;
            }
            else
            {
                ((dynamic)badgeTypeField).HorizontalAlignment = HorizontalAlignmentType.None;
            }
        }

        /// <summary>
        /// Same rule as SetHorizontalAlignment on the vertical axis. Y 0 always yields Top before
        /// Center or Bottom is tested, and any other unmatched Y yields None.
        /// </summary>
        private void SetVerticalAlignment(IDragResize badgeTypeField)
        {
            if (badgeTypeField.Y == 0)
            {
                ((dynamic)badgeTypeField).VerticalAlignment = VerticalAlignmentType.Top;
            }
            else if ((badgeTypeField.Y + badgeTypeField.Height / 2) == (int)Height / 2)
            {
                ((dynamic)badgeTypeField).VerticalAlignment = VerticalAlignmentType.Center;
            }
            else if ((badgeTypeField.Y + badgeTypeField.Height) == (int)Height)
            {
                ((dynamic)badgeTypeField).VerticalAlignment = VerticalAlignmentType.Bottom;
            }
            else
            {
                ((dynamic)badgeTypeField).VerticalAlignment = VerticalAlignmentType.None;
            }
        }

        #region Commands
        /// <summary>
        /// Creates a 100 by 20 text field with font size 12 on the current side. X and Y are not
        /// set here.
        /// </summary>
        public void AddText()
        {
            var badgeTypeTextField = BadgeTypeTextFieldViewModel.Create(new BadgeTypeTextFieldInfo());
            // Numbering is worked out against the text fields on both sides, because
            // BadgeTypeFields is used rather than the filtered view.
            badgeTypeTextField.CommonName = GlobalContext.GetNameWithNumber(Lanmerel.Keep.Windows.Properties.Resources.Text, from x in BadgeTypeFields.OfType<BadgeTypeTextFieldViewModel>() select x.CommonName);
            badgeTypeTextField.BadgeSide = IsBack ? BadgeSides.Back : BadgeSides.Front;
            badgeTypeTextField.BadgeTypeOrientation = IsBack ? BackOrientation : FrontOrientation;
            badgeTypeTextField.Text = Lanmerel.Keep.Windows.Properties.Resources.New_Text_Field;
            badgeTypeTextField.Width = 100;
            badgeTypeTextField.Height = 20;
            badgeTypeTextField.Opacity = 1;
            badgeTypeTextField.FontSize = 12;

            BadgeTypeFields.Add(badgeTypeTextField);
        }

        /// <summary>
        /// Cancelling the dialog adds nothing, and a read or conversion error is reported rather
        /// than thrown.
        /// </summary>
        public void AddImage()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = Lanmerel.Keep.Windows.Properties.Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    // The file bytes are auto-resized, then rotation is corrected. The file
                    // extension is passed along for the rotation step. A null result adds no
                    // field.
                    var image = GlobalContext.FixImageRotation(GlobalContext.AutoResizeImage(System.IO.File.ReadAllBytes(openFileDialog.FileName)), System.IO.Path.GetExtension(openFileDialog.FileName));

                    if (image != null)
                    {
                        var bitmapImage = image.ToBitmapImage();
                        // Scales the picture to fit half the badge on both axes while keeping its
                        // aspect ratio. A 400 by 300 badge and a 1000 by 500 pixel image give
                        // min(150/500, 200/1000) = 0.2, which makes the field 200 by 100. A 50 by
                        // 50 image gives min(3, 4) = 3, so small images are enlarged to 150 by
                        // 150.
                        var scale = Math.Min(Height / 2 / bitmapImage.PixelHeight, Width / 2 / bitmapImage.PixelWidth);

                        var badgeTypeImageField = BadgeTypeImageFieldViewModel.Create(new BadgeTypeImageFieldInfo());

                        badgeTypeImageField.CommonName = GlobalContext.GetNameWithNumber(Lanmerel.Keep.Windows.Properties.Resources.Image, from x in BadgeTypeFields.OfType<BadgeTypeImageFieldViewModel>() select x.CommonName);
                        badgeTypeImageField.BadgeSide = IsBack ? BadgeSides.Back : BadgeSides.Front;
                        badgeTypeImageField.BadgeTypeOrientation = IsBack ? BackOrientation : FrontOrientation;
                        badgeTypeImageField.Image.Image = image;
                        badgeTypeImageField.Width = (int)(bitmapImage.PixelWidth * scale);
                        badgeTypeImageField.Height = (int)(bitmapImage.PixelHeight * scale);
                        badgeTypeImageField.Opacity = 1;

                        BadgeTypeFields.Add(badgeTypeImageField);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "BadgeTypeViewModel", "AddImage");
            }
        }

        /// <summary>
        /// A null or empty symbology adds nothing.
        /// </summary>
        public void AddBarcode(string barcodeSymbology)
        {
            try
            {
                if (!string.IsNullOrEmpty(barcodeSymbology))
                {
                    var badgeTypeBarcodeField = BadgeTypeBarcodeFieldViewModel.Create(new BadgeTypeBarcodeFieldInfo());
                    badgeTypeBarcodeField.CommonName = GlobalContext.GetNameWithNumber(GlobalContext.GetBarcodeName(barcodeSymbology), from x in BadgeTypeFields.OfType<BadgeTypeBarcodeFieldViewModel>() select x.CommonName);
                    badgeTypeBarcodeField.BadgeSide = IsBack ? BadgeSides.Back : BadgeSides.Front;
                    badgeTypeBarcodeField.BadgeTypeOrientation = IsBack ? BackOrientation : FrontOrientation;
                    // The handler is attached before BarcodeSymbology and Image are assigned, so
                    // notifications raised by those assignments also reach it.
                    badgeTypeBarcodeField.PropertyChanged += BadgeTypeFieldPropertyChanged;
                    badgeTypeBarcodeField.BarcodeSymbology = barcodeSymbology;
                    // The initial picture is rendered with no value. The field starts as a 50 by
                    // 50 square.
                    badgeTypeBarcodeField.Image = GlobalContext.GenerateBarcode(barcodeSymbology, null, Expressions);
                    badgeTypeBarcodeField.Width = 50;
                    badgeTypeBarcodeField.Height = 50;
                    badgeTypeBarcodeField.Opacity = 1;

                    BadgeTypeFields.Add(badgeTypeBarcodeField);
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "BadgeTypeViewModel", "AddBarcode");
            }
        }
        #endregion
    }
}
