/*
 * Runs the modal dialog that manages custom icon images for a floor plan. Images and LibraryImages
 * hold paired entries, and an empty Href marks an entry not yet on the server. A local pair shares
 * one Key, while an uploaded image points to its GenericInfo through a "Generic" object link.
 * AddNewCustomImage adds a local pair from a chosen file, DeleteCustomImage removes a pair and
 * deletes uploaded ones on the server, and Save closes the window and then uploads each local
 * pair. Ok and Cancel close after dropping local pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;
using IOPath = System.IO.Path;
using File = System.IO.File;
using Microsoft.Win32;
using System.Drawing;
using DevExpress.Data.Filtering;

namespace Lanmerel.Keep.Windows
{
    public class FloorplanCustomImageViewModel : ViewModel
    {
        FloorplanCustomImageView FloorplanCustomImageView;

        /// <summary>
        /// True while any image has no Href, meaning it is still only local, or while ReloadSave is
        /// set.
        /// </summary>
        public virtual bool CanSave
        {
            get => Images.Any(x => string.IsNullOrEmpty(x.Href)) || ReloadSave;
        }

        public virtual bool _ReloadSave { get; set; }

        /// <summary>
        /// CanSave is computed, so changing this flag must raise CanSave's notification itself.
        /// </summary>
        public virtual bool ReloadSave
        {
            get => _ReloadSave;
            set
            {
                _ReloadSave = value;
                RaisePropertyChanged(() => CanSave);
            }
        }

        public virtual ObservableCollection<ImageInfo> Images { get; set; } = new ObservableCollection<ImageInfo>();
        public virtual ObservableCollection<GenericInfo> LibraryImages { get; set; } = new ObservableCollection<GenericInfo>();

        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;
        public virtual int Selected { get; set; }
        public virtual FolderInfo Folder { get; set; }
        public virtual BaseInfo Parent { get; set; }
        public virtual bool Edit { get; set; }

        public static FloorplanCustomImageViewModel ShowDialog(ObservableCollection<GenericInfo> generics, ObservableCollection<ImageInfo> images, BaseInfo floorPlan, bool isEdit)
        {
            var vm = ViewModelSource.Create(() => new FloorplanCustomImageViewModel());
            vm.FloorplanCustomImageView = new FloorplanCustomImageView { Owner = (System.Windows.Window)GlobalContext.MainView };
            vm.FloorplanCustomImageView.DataContext = vm;
            vm.Folder = GlobalContext.CurrentFolder;
            // The dialog works on the caller's collection instances until Ok or Cancel replaces
            // them with filtered copies on the view model.
            vm.Images = images;
            vm.LibraryImages = generics;
            vm.Parent = floorPlan;
            vm.Edit = isEdit;
            vm.FloorplanCustomImageView.ShowDialog();
            return vm;
        }

        public void Ok()
        {
            // With no images, Ok does nothing and the window stays open.
            if (!Images.Any()) return;
            // Refuses to accept a selection that has not been uploaded yet, and warns instead.
            if (string.IsNullOrEmpty(Images[Selected].Href))
            {
                DXMessageBox.Show(Properties.Resources.Save_Icon, @Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ButtonResult = PromptButtons.Ok;
            // Local pairs are dropped, so the result lists only uploaded entries.
            Images = new ObservableCollection<ImageInfo>(Images.Where(x => !string.IsNullOrEmpty(x.Href)));
            LibraryImages = new ObservableCollection<GenericInfo>(LibraryImages.Where(x => !string.IsNullOrEmpty(x.Href)));
            FloorplanCustomImageView.Close();
        }

        public void Cancel()
        {
            ButtonResult = PromptButtons.Cancel;
            Images = new ObservableCollection<ImageInfo>(Images.Where(x => !string.IsNullOrEmpty(x.Href)));
            LibraryImages = new ObservableCollection<GenericInfo>(LibraryImages.Where(x => !string.IsNullOrEmpty(x.Href)));
            FloorplanCustomImageView.Close();
        }

        public void AddNewCustomImage()
        {
            GenericInfo generic = new GenericInfo { TypeName = "CustomIcon" };
            // The key comes from the new object's hash code and pairs this generic with its image
            // until upload; Save matches them by this Key.
            generic.Key = generic.GetHashCode().ToString();
            ImageInfo image = new ImageInfo { Key = generic.Key, Category = "CustomIcon" };

            OpenFileDialog dialogCustomImg = new OpenFileDialog()
            {
                Filter = $@"{Properties.Resources.Images} (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
            };
            
            // Cancelling the file picker adds nothing.
            if (dialogCustomImg.ShowDialog() != true)
            {
	            return;
            }
            try
            {
                // The file bytes are resized first, and then the rotation is corrected using the
                // file's extension.
                image.Image = GlobalContext.FixImageRotation(
	                GlobalContext.AutoResizeImage(
		                File.ReadAllBytes(dialogCustomImg.FileName)), 
	                IOPath.GetExtension(dialogCustomImg.FileName));
                LibraryImages.Add(generic);
                Images.Add(image);
                RaisePropertyChanged(() => CanSave);
            }
            catch
            {
                // ignore
            }
        }

        public async Task DeleteCustomImage(ImageEdit selectedImage)
        {
            if (DXMessageBox.Show(Properties.Resources.Delete_Icon, @Properties.Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                ImageInfo image = (ImageInfo)selectedImage.DataContext;
                if (!string.IsNullOrEmpty(image.Href))
                {
                    // For uploaded images the paired generic is found through the image's
                    // "Generic" link, not its Key.
                    string genericKey = image.ObjectLinks.SingleOrDefault(x => x.Relation == "Generic").LinkedObjectKey;
                    GenericInfo generic = LibraryImages.SingleOrDefault(x => x.Key == genericKey);
                    Images.Remove(image);
                    LibraryImages.Remove(generic);
                    // Both entries are removed from the lists before the server deletes are
                    // awaited.
                    await GlobalContext.Client.DeleteImageAsync(image);
                    await GlobalContext.Client.DeleteGenericAsync(generic);

                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        ItemKey = Parent.Key
                    });
                }
                else
                {
                    // For local images the generic shares the image's Key, as set in
                    // AddNewCustomImage; nothing is sent to the server.
                    GenericInfo generic = LibraryImages.SingleOrDefault(x => x.Key == image.Key);
                    Images.Remove(image);
                    LibraryImages.Remove(generic);
                    
                    // Resets the selection to the first image, since the removed one may have been
                    // selected.
                    Selected = 0;
                }
            }
        }

        public async Task Save()
        {
            try
            {
                // The window closes before uploads start, so any failure in the loop is reported
                // in a message box afterwards.
                FloorplanCustomImageView.Close();
                // Only local pairs are uploaded. A fresh GenericInfo is created on the server for
                // each one, and the image is attached to it rather than to the local generic.
                foreach (var generic in LibraryImages)
                {
                    if (string.IsNullOrEmpty(generic.Href))
                    {
                        var img = Images.SingleOrDefault(x => x.Key == generic.Key);
                        // Skips a generic whose image is missing or has no image data.
                        if (img != null && img?.Image != null)
                        {
                            var result = await GlobalContext.Client.AddGenericAsync(Folder,
                                new GenericInfo() { TypeName = "CustomIcon", Values = "{}" });
                            await GlobalContext.Client.AddImageToObjectAsync(result, img, true);
                        }
                    }
                }

                // Sent only after every upload succeeds, so that views reload the floor plan's
                // images.
                Messenger.Default.Send(new RefreshRequired
                {
                    FolderKey = Folder.Key,
                    ForType = typeof(ImageInfo),
                    ItemKey = Parent.Key
                });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, @Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
