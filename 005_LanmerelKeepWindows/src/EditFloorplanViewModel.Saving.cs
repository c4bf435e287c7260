/*
 * Saves an edited floor plan to the server in one pass. The user first confirms a display name,
 * then the plan and its background image are added (new plan) or updated (existing plan). Next,
 * the default device icons whose category names are listed in DirtyDefaultFloorplanItemImages are
 * uploaded or deleted. Finally, each pending change tracker for a placed item is sent as a create,
 * update or delete, with its linked objects and custom icon. After all of that succeeds, dirty
 * state is cleared and a RefreshRequired message is broadcast.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class EditFloorplanViewModel : DocumentViewModel<FloorplanInfo>
	{
		/// <summary>
		/// Saves the plan in a fixed order: the plan and its background image first, then the
		/// default device icons, then the plan items. Items and icons are attached to Item, so a
		/// new plan must already have its server key before they are sent. Any failure stops the
		/// rest of the save and is shown in a message box. Trackers already sent are removed, the
		/// others and IsDirty are left as they were, so a later save sends the remaining changes again.
		/// </summary>
		private async Task SaveItem()
		{
			// Everything below runs inside one try, so the first exception from any server call or
			// dynamic member lookup skips all later steps, including clearing the dirty state.
			try
			{
				// The dialog is seeded with the current name. Any result other than Ok returns
				// before any server call, so nothing is saved and IsDirty stays as it was.
				var result = DisplayTextViewModel.ShowDialog(Properties.Resources.Floorplan, CommonName);
				if (result.ButtonResult != PromptButtons.Ok) return;
				// The new name is stored before the server calls, so it stays in the view model
				// even if a later step fails.
				CommonName = result.DisplayName;
				// An empty Href is taken to mean the plan does not exist on the server yet, which
				// selects the add path instead of the update path.
				if (string.IsNullOrEmpty(Href))
				{
					// Item is replaced by the object the server returns, so every later call that
					// passes Item uses that returned object.
					Item = await GlobalContext.Client.AddFloorplanAsync(Folder, Item);
					// The local picture is held here and put back on the returned ImageInfo, so
					// the view keeps the bytes it had whatever the returned object carries.
					var fileImage = ImageInfo.Image;
					ImageInfo = await GlobalContext.Client.AddImageToObjectAsync(Item, new ImageInfo() { CommonName = CommonName, Category = "Floorplan", Image = ImageInfo.Image }, false);
					ImageInfo.Image = fileImage;
				}
				else
				{
					// For an existing plan, both the plan and its image are sent on every save,
					// whether or not the image changed.
					await GlobalContext.Client.UpdateFloorplanAsync(Item);
					await GlobalContext.Client.UpdateImageAsync(ImageInfo);
				}

				// Only the categories named in this set are touched, and the names must match
				// exactly (including the spaces in "Intrusion Output" and "Floorplan Link").
				if (DirtyDefaultFloorplanItemImages.Any())
				{
					// Each category follows the same rule. With a local image, it is added to Item
					// and the local bytes are kept. With no image but a server Key, the server
					// copy is deleted and the field cleared. With neither, nothing is sent.
					if (DirtyDefaultFloorplanItemImages.Contains("Reader"))
					{
						if (ReaderImageItem?.Image != null)
						{
							var fileImage = ReaderImageItem.Image;
							ReaderImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, ReaderImageItem, true);
							ReaderImageItem.Image = fileImage;
						}
						else if (ReaderImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(ReaderImageItem);
							ReaderImageItem = null;
						}
					}
					// Same add-or-delete rule as the Reader category.
					if (DirtyDefaultFloorplanItemImages.Contains("Input"))
					{
						if (InputImageItem?.Image != null)
						{
							var fileImage = InputImageItem.Image;
							InputImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, InputImageItem, true);
							InputImageItem.Image = fileImage;
						}
						else if (InputImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(InputImageItem);
							InputImageItem = null;
						}
					}
					if (DirtyDefaultFloorplanItemImages.Contains("Output"))
					{
						if (OutputImageItem?.Image != null)
						{
							var fileImage = OutputImageItem.Image;
							OutputImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, OutputImageItem, true);
							OutputImageItem.Image = fileImage;
						}
						else if (OutputImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(OutputImageItem);
							OutputImageItem = null;
						}
					}
					// Same add-or-delete rule as the Reader category.
					if (DirtyDefaultFloorplanItemImages.Contains("Camera"))
					{
						if (CameraImageItem?.Image != null)
						{
							var fileImage = CameraImageItem.Image;
							CameraImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, CameraImageItem, true);
							CameraImageItem.Image = fileImage;
						}
						else if (CameraImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(CameraImageItem);
							CameraImageItem = null;
						}
					}
					if (DirtyDefaultFloorplanItemImages.Contains("Area"))
					{
						if (AreaImageItem?.Image != null)
						{
							var fileImage = AreaImageItem.Image;
							AreaImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, AreaImageItem, true);
							AreaImageItem.Image = fileImage;
						}
						else if (AreaImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(AreaImageItem);
							AreaImageItem = null;
						}
					}
					if (DirtyDefaultFloorplanItemImages.Contains("Point"))
					{
						if (PointImageItem?.Image != null)
						{
							var fileImage = PointImageItem.Image;
							PointImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, PointImageItem, true);
							PointImageItem.Image = fileImage;
						}
						else if (PointImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(PointImageItem);
							PointImageItem = null;
						}
					}
					// The category name contains a space and must match the string added to the
					// set exactly.
					if (DirtyDefaultFloorplanItemImages.Contains("Intrusion Output"))
					{
						if (IntrusionOutputImageItem?.Image != null)
						{
							var fileImage = IntrusionOutputImageItem.Image;
							IntrusionOutputImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, IntrusionOutputImageItem, true);
							IntrusionOutputImageItem.Image = fileImage;
						}
						else if (IntrusionOutputImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(IntrusionOutputImageItem);
							IntrusionOutputImageItem = null;
						}
					}
					if (DirtyDefaultFloorplanItemImages.Contains("Station"))
					{
						if (StationImageItem?.Image != null)
						{
							var fileImage = StationImageItem.Image;
							StationImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, StationImageItem, true);
							StationImageItem.Image = fileImage;
						}
						else if (StationImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(StationImageItem);
							StationImageItem = null;
						}
					}
					// The category name contains a space and must match the string added to the
					// set exactly.
					if (DirtyDefaultFloorplanItemImages.Contains("Floorplan Link"))
					{
						if (FloorplanLinkImageItem?.Image != null)
						{
							var fileImage = FloorplanLinkImageItem.Image;
							FloorplanLinkImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, FloorplanLinkImageItem, true);
							FloorplanLinkImageItem.Image = fileImage;
						}
						else if (FloorplanLinkImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(FloorplanLinkImageItem);
							FloorplanLinkImageItem = null;
						}
					}
					if (DirtyDefaultFloorplanItemImages.Contains("Procedure"))
					{
						if (ProcedureImageItem?.Image != null)
						{
							var fileImage = ProcedureImageItem.Image;
							ProcedureImageItem = await GlobalContext.Client.AddImageToObjectAsync(Item, ProcedureImageItem, true);
							ProcedureImageItem.Image = fileImage;
						}
						else if (ProcedureImageItem?.Key != null)
						{
							await GlobalContext.Client.DeleteImageAsync(ProcedureImageItem);
							ProcedureImageItem = null;
						}
					}
					// The set is cleared only after all categories succeed. If the Camera upload
					// throws, Reader, Input and Output have already been sent but stay listed, so
					// the next save sends them again.
					DirtyDefaultFloorplanItemImages.Clear();
				}

				// Iterates over a snapshot copy because trackers are removed from ChangeTrackers
				// inside the loop, which would otherwise break enumeration.
				foreach (var changeTracker in ChangeTrackers.ToList())
				{
					// Trackers whose object is not an IDragResize make no server call and are
					// simply removed at the bottom of the loop.
					if (changeTracker.KeepObject is IDragResize)
					{
						// Item is read through dynamic because the tracked objects are different
						// concrete types. If the runtime type has no Item member, the lookup
						// throws and the catch below reports it.
						var item = ((dynamic)changeTracker.KeepObject).Item;
						// A tracker whose Item is null makes no server call and is dropped.
						if (item != null)
						{
							// On create, the object returned by the server replaces the local Item
							// before any connections are made, so the connections are attached to
							// that returned item.
							if (changeTracker.ChangeType == ChangeType.Create)
							{
								((dynamic)changeTracker.KeepObject).Item = await GlobalContext.Client.AddFloorplanItemAsync(Item, item);

								// A hardware item is linked to its Hardware without a null check.
								// Link and procedure items are only linked when their target is
								// set.
								if (changeTracker.KeepObject is FloorplanHardwareItemViewModel)
								{
									await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanHardwareItemViewModel)changeTracker.KeepObject).Hardware, "Hardware", true);

									if (((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon", true);
									}
								}
								if (changeTracker.KeepObject is FloorplanLinkItemViewModel && ((FloorplanLinkItemViewModel)changeTracker.KeepObject).FloorplanLink != null)
								{
									await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanLinkItemViewModel)changeTracker.KeepObject).FloorplanLink, "FloorplanLink", true);

									if (((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon",
											true);
									}
								}
								if (changeTracker.KeepObject is FloorplanProcedureItemViewModel && ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Procedure != null)
								{
									await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Procedure, "Procedure", true);

									if (((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon",
											true);
									}
								}
							}
							else if (changeTracker.ChangeType == ChangeType.Update)
							{
								// On update, the item itself is sent first. The relation handling
								// below then works on the view model's Item.
								await GlobalContext.Client.UpdateFloorplanItemAsync(item);

								if (changeTracker.KeepObject is FloorplanHardwareItemViewModel)
								{
									// The existing CustomIcon link is read before anything
									// changes, so a removed icon can still be found by its key.
									// SingleOrDefault throws if more than one CustomIcon link is
									// present.
									var customIconObjectLink = ((FloorplanHardwareItemViewModel) changeTracker.KeepObject).Item.ObjectLinks
										.SingleOrDefault(x => x.Relation == "CustomIcon");
									// When an icon is set, it is assigned on the server and the
									// local ObjectLinks are rebuilt with a single CustomIcon link.
									// For example, [Hardware, CustomIcon(old)] becomes [Hardware,
									// CustomIcon(new)].
									if (((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon", true);
										var objectLinks = ((FloorplanHardwareItemViewModel)changeTracker.KeepObject).Item.ObjectLinks.ToList();
										if (objectLinks.Any(x => x.Relation == "CustomIcon")) objectLinks = objectLinks.Where(x => x.Relation != "CustomIcon").ToList();
										objectLinks.Add(((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer.AsObjectLink("CustomIcon"));
										((FloorplanHardwareItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = objectLinks.ToArray();
									}
									else if (((FloorplanHardwareItemViewModel)changeTracker.KeepObject).IconContainer == null && customIconObjectLink != null)
									{
										// When the icon was cleared, the linked icon is looked up
										// in CustomIcons by the old link's key. After the server
										// call, every CustomIcon link is dropped from the local
										// ObjectLinks.
										var customIcon = CustomIcons.SingleOrDefault(x => x.Key == customIconObjectLink.LinkedObjectKey);
										await GlobalContext.Client.RemoveConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, customIcon, "CustomIcon");
										((FloorplanHardwareItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = ((FloorplanHardwareItemViewModel)changeTracker.KeepObject).Item.ObjectLinks
											.Where(x => x.Relation != "CustomIcon").ToArray();
									}
								}
								// For link items, the FloorplanLink relation is re-sent on every
								// update. The custom icon is only handled when FloorplanLink is
								// set.
								if (changeTracker.KeepObject is FloorplanLinkItemViewModel && ((FloorplanLinkItemViewModel)changeTracker.KeepObject).FloorplanLink != null)
								{
									await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanLinkItemViewModel)changeTracker.KeepObject).FloorplanLink, "FloorplanLink", true);
									var customIconObjectLink = ((FloorplanLinkItemViewModel) changeTracker.KeepObject).Item.ObjectLinks
										.SingleOrDefault(x => x.Relation == "CustomIcon");
									if (((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon", true);
										var objectLinks = ((FloorplanLinkItemViewModel)changeTracker.KeepObject).Item.ObjectLinks.ToList();
										if (objectLinks.Any(x => x.Relation == "CustomIcon")) objectLinks = objectLinks.Where(x => x.Relation != "CustomIcon").ToList();
										objectLinks.Add(((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer.AsObjectLink("CustomIcon"));
										((FloorplanLinkItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = objectLinks.ToArray();
									}
									else if (((FloorplanLinkItemViewModel)changeTracker.KeepObject).IconContainer == null && customIconObjectLink != null)
									{
										var customIcon = CustomIcons.SingleOrDefault(x => x.Key == customIconObjectLink.LinkedObjectKey);
										await GlobalContext.Client.RemoveConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, customIcon, "CustomIcon");
										((FloorplanLinkItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = ((FloorplanLinkItemViewModel)changeTracker.KeepObject).Item.ObjectLinks
											.Where(x => x.Relation != "CustomIcon").ToArray();
									}
								}
								// Same handling as link items: the Procedure relation is re-sent,
								// and the custom icon is only handled when Procedure is set.
								if (changeTracker.KeepObject is FloorplanProcedureItemViewModel && ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Procedure != null)
								{
									await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Procedure, "Procedure", true);
									var customIconObjectLink = ((FloorplanProcedureItemViewModel) changeTracker.KeepObject).Item.ObjectLinks
										.SingleOrDefault(x => x.Relation == "CustomIcon");
									if (((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer != null)
									{
										await GlobalContext.Client.AssignConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer, "CustomIcon", true);
										var objectLinks = ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Item.ObjectLinks.ToList();
										if (objectLinks.Any(x => x.Relation == "CustomIcon")) objectLinks = objectLinks.Where(x => x.Relation != "CustomIcon").ToList();
										objectLinks.Add(((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer.AsObjectLink("CustomIcon"));
										((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = objectLinks.ToArray();
									}
									else if (((FloorplanProcedureItemViewModel)changeTracker.KeepObject).IconContainer == null && customIconObjectLink != null)
									{
										var customIcon = CustomIcons.SingleOrDefault(x => x.Key == customIconObjectLink.LinkedObjectKey);
										await GlobalContext.Client.RemoveConnectedObjectAsync(((dynamic)changeTracker.KeepObject).Item, customIcon, "CustomIcon");
										((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Item.ObjectLinks = ((FloorplanProcedureItemViewModel)changeTracker.KeepObject).Item.ObjectLinks
											.Where(x => x.Relation != "CustomIcon").ToArray();
									}
								}
							}
							else if (changeTracker.ChangeType == ChangeType.Delete)
							{
								// A delete sends only the item. Its relations are not removed
								// separately here.
								await GlobalContext.Client.DeleteFloorplanItemAsync(item);
							}
						}
					}
					// A tracker is removed only once its server calls have finished, so a failure
					// part way through leaves it and all later trackers queued for the next save.
					ChangeTrackers.Remove(changeTracker);
				}
				ChangeTrackers.Clear();
				// The editor is marked clean only after the plan, icons and every tracker have
				// succeeded.
				IsDirty = false;
				// Item.Key here is the server's key, including for a plan that was just created,
				// so listeners can locate the saved plan in its folder.
				Messenger.Default.Send(new RefreshRequired()
				{
					FolderKey = Folder.Key, ForType = typeof(FloorplanInfo), ItemKey = Item.Key, CommonName = Item.CommonName
				});
			}
			catch (Exception e)
			{
				// The text shown comes from GlobalContext.HandleException, which receives the
				// class name and the "Saving" operation label along with the exception.
				DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EditFloorplanViewModel), "Saving"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}
	}
}
