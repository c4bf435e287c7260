// Another version's Saving() of EditFloorplanViewModel (moved here out of EditFloorplanViewModel.Editing.cs; left out of the build:
// it calls FloorplanInfo.FloorplanItems, Client.CreateFloorplanAsync/*FloorplanItemImageAsync/UpdateSystemSettingAsync and GlobalSettings, which no file holds).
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
        /// <summary>
        /// Writes the floorplan to the server, then syncs custom icon images and the global
        /// floorplan item icon setting. Any failure shows an error box and skips the remaining
        /// steps, but IsSaving is cleared in every case.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                Item.FloorplanItems = FloorplanItems.Select(x => x.Item).ToList();

                if (Item.Key == null)
                {
                    Item = await GlobalContext.Client.CreateFloorplanAsync(Item);

                    // The returned object replaces Item, so the item list is assigned again here
                    // so the new instance carries the items placed on the plan.
                    Item.FloorplanItems = FloorplanItems.Select(x => x.Item).ToList();

                    // A plan saved with a blank name takes its new server key as its name.
                    if (string.IsNullOrWhiteSpace(Item.CommonName))
                    {
                        Item.CommonName = Item.Key;
                    }
                }
                else
                {
                    Item = await GlobalContext.Client.UpdateFloorplanAsync(Item);
                }

                if (CustomIconsImages != null)
                {
                    // Works on a deep clone, so the server calls below get copies of the images
                    // and the collection bound to the view is not passed to them.
                    foreach (var image in GlobalContext.DeepClone(CustomIconsImages))
                    {
                        // Only one branch runs per image, in this order: a dirty non-library image
                        // is created; otherwise one linked to the current floorplan is updated;
                        // otherwise one with a floorplan link and no current link at all is
                        // deleted.
                        if (!image.PublicLibrary && image.IsDirty)
                        {
                            await GlobalContext.Client.CreateFloorplanItemImageAsync(image, CustomIcons);
                        }
                        else if (image.ObjectLinks.Any(x => x.Relation == "Floorplan" && x.Current))
                        {
                            await GlobalContext.Client.UpdateFloorplanItemImageAsync(image, null);
                        }
                        else if (image.ObjectLinks.Any(x => x.Relation == "Floorplan") && !image.ObjectLinks.Any(x => x.Current))
                        {
                            await GlobalContext.Client.DeleteFloorplanItemImageAsync(image);
                        }
                    }
                }

                // Builds a pipe-separated list of the generic icon keys used by items that have an
                // image, e.g. keys "a" and "b" give "a|b". Duplicates are kept, one entry per
                // item.
                string floorplanItemIcons = "";
                foreach (var image in Item.FloorplanItems.Where(x => !string.IsNullOrWhiteSpace(x.Image) && x.ObjectLinks.Any(y => y.Relation == GenericInfo.RelationString)))
                {
                    // SingleOrDefault throws if an item has more than one generic link. That
                    // exception goes to the catch below and stops the save after the floorplan
                    // itself has been stored.
                    floorplanItemIcons = floorplanItemIcons + image.ObjectLinks.SingleOrDefault(x => x.Relation == GenericInfo.RelationString).LinkedObjectKey + "|";
                }

                if (floorplanItemIcons?.Length > 0)
                {
                    floorplanItemIcons = floorplanItemIcons.Substring(0, floorplanItemIcons.Length - 1); //removing last pipe
                }

                // The system setting is sent to the server only when the joined string differs
                // from the current one, so saving without icon changes makes no extra call.
                if (floorplanItemIcons != GlobalSettings.Current.FloorplanItemIcons)
                {
                    GlobalSettings.Current.FloorplanItemIcons = floorplanItemIcons;
                    await GlobalContext.Client.UpdateSystemSettingAsync(GlobalSettings.Current.SystemSetting);
                }

                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(FloorplanInfo), ItemKey = Item.Key });

                // SetValues runs after the refresh message, and GlobalSettings is raised last so
                // bindings read the updated icon list.
                SetValues();

                GlobalContext.RaisePropertyChanged(nameof(GlobalSettings));
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(EditFloorplanViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsSaving = false;
        }
    }
}
