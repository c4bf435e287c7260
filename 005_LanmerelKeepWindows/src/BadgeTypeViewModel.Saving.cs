/*
 * Saves a badge type and then pushes its pending related edits to the server through
 * GlobalContext.Client. The item is added or updated first, which gives a new item its server key.
 * Then the message template link, access level associations and layout fields are applied from
 * ChangeTrackers. Each tracker is removed once it has been applied. A RefreshRequired message then
 * goes out, and any exception is shown in a message box instead of being rethrown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it or observe its exceptions, so
        /// every failure is handled by the catch block below.
        /// </summary>
        public override async void Save()
        {
            try
            {
                // This flag is set before the error check and is not reset anywhere in this
                // method.
                IsSubmitting = true;

                // Nothing is sent while validation errors exist, and trackers and IsDirty are left
                // untouched for a later attempt.
                if (HasErrors) return;

                if (IsDirty)
                {
                    // An empty Href marks an item that is not yet on the server, so it is added,
                    // and the returned object replaces Item to carry its new key.
                    if (string.IsNullOrEmpty(Href))
                        // Perform Add
                        Item = await GlobalContext.Client.AddBadgeTypeAsync(Folder, Item);
                    else
                        await GlobalContext.Client.UpdateBadgeTypeAsync(Item);
                }

                // Links, associations and fields all need the item's key, so they are skipped
                // while Item.Key is null.
                if (Item.Key != null)
                {
                    RefreshAssociationsCommand?.Execute(null);

                    // A chosen template is assigned under the LanmerelOneMessageTemplate relation.
                    // With no template chosen, any existing link of that relation is removed
                    // instead.
                    if (LanmerelOneTemplate != null)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, LanmerelOneTemplate, "LanmerelOneMessageTemplate", true);
                    }
                    else
                    {
                        // SingleOrDefault throws if the item has more than one link of this
                        // relation, and the catch block then reports that.
                        var lanmerelOneTemplateKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "LanmerelOneMessageTemplate");

                        if (lanmerelOneTemplateKey != null)
                        {
                            // The template object to unlink is looked up in Templates by the key
                            // stored on the link.
                            var templateToDelete = Templates.SingleOrDefault(x => x.Key == lanmerelOneTemplateKey.LinkedObjectKey);

                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, templateToDelete, "LanmerelOneMessageTemplate");
                        }
                    }

                    // The loop walks a ToList snapshot, so removing trackers from the live
                    // collection inside it is allowed.
                    foreach (var change in ChangeTrackers.ToList())
                    {
                        // This is an exact type test, so objects of types derived from
                        // AssociationViewModel are not handled by this branch.
                        if (change.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            var association = change.KeepObject as AssociationViewModel;

                            if (association != null)
                            {
                                // An association that holds only a key is loaded by id and wrapped
                                // in a new local view model. The tracker still refers to the
                                // original object.
                                if (association.Item == null && association.Key != null)
                                {
                                    var allAccessLevels = await GlobalContext.Client.GetByIdsAsync(new[] { association.Key });

                                    association = new AssociationViewModel(allAccessLevels.FirstOrDefault(), true);
                                }

                                // If the lookup returned nothing, Item is null, this test fails
                                // and no access level call is made.
                                if (association.Item is AccessLevelInfo)
                                {
                                    if (change.ChangeType == ChangeType.Create)
                                    {
                                        // Item.ObjectLinks is extended after the server call so
                                        // the local links match what the server now holds.
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, (AccessLevelInfo)association.Item, "AccessLevel");

                                        Item.ObjectLinks = Item.ObjectLinks.Concat(new[]
                                                {
                                                    ((AccessLevelInfo)association.Item).AsObjectLink(
                                                        "AccessLevel")
                                                })
                                            .ToArray();
                                    }
                                    else if (change.ChangeType == ChangeType.Update)
                                    {
                                        // An update is sent as remove-then-assign, and the local
                                        // link whose key equals the previous item's key is swapped
                                        // for the new one.
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item,
                                            (AccessLevelInfo)association.PreviousItem, "AccessLevel");

                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, (AccessLevelInfo)association.Item,
                                            "AccessLevel");

                                        Item.ObjectLinks = Item.ObjectLinks.ReplaceItem(x =>
                                                x.LinkedObjectKey == ((AccessLevelInfo)association.PreviousItem).Key,
                                            ((AccessLevelInfo)association.Item).AsObjectLink(
                                                "AccessLevel")).ToArray();
                                    }
                                    else if (change.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (AccessLevelInfo)association.Item,
                                            "AccessLevel");

                                        // This drops every AccessLevel link from the local list,
                                        // not only the one that matched this association.
                                        Item.ObjectLinks = Item.ObjectLinks.Where(x => x.Relation != "AccessLevel")
                                            .ToArray();
                                    }
                                }

                                // Clearing PreviousItem means the next update is measured against
                                // the current access level.
                                association.PreviousItem = null;
                            }
                        }

                        if (change.KeepObject is IDragResize)
                        {
                            // Item is read through dynamic, so it is resolved at runtime. A
                            // tracked object without an Item member throws and ends up in the
                            // catch block.
                            var item = ((dynamic)change.KeepObject).Item;

                            if (item != null)
                            {
                                if (change.ChangeType == ChangeType.Create)
                                {
                                    ((dynamic)change.KeepObject).Item = await GlobalContext.Client.AddBadgeTypeFieldAsync(Item, item);

                                    // For image fields, the field is created first and the image
                                    // is then attached to the field object the server returned.
                                    if (change.KeepObject is BadgeTypeImageFieldViewModel)
                                    {
                                        // The image data is captured before the call, so the view
                                        // model's Image ends up as the returned info carrying that
                                        // data.
                                        var image = (change.KeepObject as BadgeTypeImageFieldViewModel).Image.Image;

                                        var imageInfo = (ImageInfo)await GlobalContext.Client.AddImageToObjectAsync(((dynamic)change.KeepObject).Item, new ImageInfo
                                        {
                                            CommonName =
                                                    Properties.Resources.Image_for + " " + Item.CommonName,
                                            Image = (change.KeepObject as BadgeTypeImageFieldViewModel).Image.Image,
                                            Category = "Image"
                                        });

                                        imageInfo.Image = image;

                                        (change.KeepObject as BadgeTypeImageFieldViewModel).Image = imageInfo;
                                    }
                                    else
                                    {
                                        if (change.KeepObject is BadgeTypeIdPhotoFieldViewModel)
                                        {
                                            var idPhotoField = change.KeepObject as BadgeTypeIdPhotoFieldViewModel;

                                            // The metadata pair is stored as height first, then
                                            // width, taken from the rendered image's actual size.
                                            await GlobalContext.Client.SetMetadataAsync(idPhotoField.Item, "ActualBadgeDimensions", new Pair<double, double>(idPhotoField.VisualImage.ActualHeight, idPhotoField.VisualImage.ActualWidth));
                                        }
                                    }
                                }
                                else if (change.ChangeType == ChangeType.Update)
                                {
                                    // A null CommonName is replaced with an empty string before
                                    // the field is updated.
                                    if (item.CommonName == null)
                                    {
                                        item.CommonName = "";
                                    }

                                    if (change.KeepObject is BadgeTypeIdPhotoFieldViewModel)
                                    {
                                        var idPhotoField = change.KeepObject as BadgeTypeIdPhotoFieldViewModel;

                                        await GlobalContext.Client.SetMetadataAsync(idPhotoField.Item, "ActualBadgeDimensions", new Pair<double, double>(idPhotoField.VisualImage.ActualHeight, idPhotoField.VisualImage.ActualWidth));
                                    }

                                    // For ID photo fields, the dimension metadata is written
                                    // before the field itself is updated.
                                    await GlobalContext.Client.UpdateBadgeTypeFieldAsync(item);
                                }
                                else if (change.ChangeType == ChangeType.Delete)
                                {
                                    // The field is deleted before its attached image, which is
                                    // deleted only for image fields.
                                    await GlobalContext.Client.DeleteBadgeTypeFieldAsync(item);

                                    if (change.KeepObject is BadgeTypeImageFieldViewModel)
                                    {
                                        await GlobalContext.Client.DeleteImageAsync((change.KeepObject as BadgeTypeImageFieldViewModel).Image);
                                    }
                                }
                            }
                        }

                        ChangeTrackers.Remove(change);
                    }
                }

                // Listeners are told to refresh this badge type within its folder, using the key
                // and name from the saved item.
                Messenger.Default.Send(new RefreshRequired
                {
                    FolderKey = Folder.Key,
                    ForType = typeof(BadgeTypeInfo),
                    ItemKey = Item.Key,
                    CommonName = Item.CommonName
                });

                // Trackers and IsDirty are cleared only after every step succeeds. If a step
                // throws, only the trackers not yet applied stay for the next save.
                ChangeTrackers.Clear();
                IsDirty = false;
            }
            catch (Exception ex)
            {
                // The exception is passed to GlobalContext.HandleException, and the message box
                // shows the text it returns.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel),
                        "Saving"), Properties.Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
    }
}
