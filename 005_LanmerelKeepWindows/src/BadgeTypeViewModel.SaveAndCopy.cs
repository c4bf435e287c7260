/*
 * Copies the badge type being edited, together with its fields and field images, to one or more
 * folders through GlobalContext.Client. For an enterprise instance that has shared instance
 * folders, it asks the user whether to copy into those folders; otherwise it copies into the
 * current Folder. Each copy first reloads the badge types, then calls AddCopyAsync, which sends
 * Item with a numbered name and no monikers and then restores the originals. The copy is opened as
 * a new document, and a refresh message is sent for the target folder. IsSaving and the Close and
 * Delete command states are kept in step with the work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.Collections;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Because this is async void, no caller can await it or see its exceptions. The outer
        /// catch is the only place a failure from any await is handled; without it the exception
        /// would be rethrown on the UI synchronization context.
        /// </summary>
        public async void SaveAndCopy()
        {
            try
            {
                // Only the first 1000 matches are read. Matches that are not folders are dropped
                // on the next line.
                IEnumerable<BaseInfo> baseInfos = await GlobalContext.Client.SearchAsync(Folder, "type:Instance", 0, 1000);
                IEnumerable<FolderInfo> sharedInstanceFolders = baseInfos.OfType<FolderInfo>();

                // The prompt appears only when every condition holds. If any fails, control falls
                // through to the plain copy into Folder below.
                if (IsEnterpriseInstance && sharedInstanceFolders.Any() && !HasErrors && CanCopy())
                {
                    // The buttons are Yes and No. Yes leads to choosing shared folders; No copies
                    // into the current Folder with its access levels.
                    MessageBoxResult messageBoxResult = DXMessageBox.Show(Properties.Resources.Would_you_like_to_copy_to_a_shared_Instance, Properties.Resources.Notification, 
                        MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        // Every shared instance folder found by the search is offered. The
                        // selected list starts empty, so the user picks the targets.
                        ObservableCollection<AssociationViewModel> availableSharedInstanceFolders = new ObservableCollection<AssociationViewModel>(sharedInstanceFolders.Select(x => new AssociationViewModel(x, true)));

                        ObservableCollection<AssociationViewModel> selectedSharedInstanceFolders = new ObservableCollection<AssociationViewModel>();

                        BatchAssignmentViewModel batchAssignmentViewModel = BatchAssignmentViewModel.ShowDialog(availableSharedInstanceFolders, selectedSharedInstanceFolders, "Shared Instances");

                        // Any result other than Ok ends the method without copying anything.
                        if (batchAssignmentViewModel.ButtonResult == PromptButtons.Ok)
                        {
                            List<BatchAssignmentItemViewModel> selectedBatchAssignmentItems = batchAssignmentViewModel.BatchAssignmentItems.Where(x => x.IsSelected).ToList();

                            // An Ok with nothing ticked saves nothing and leaves IsSaving
                            // untouched.
                            if (selectedBatchAssignmentItems.Count() > 0)
                            {
                                IsSaving = true;

                                foreach (BatchAssignmentItemViewModel batchAssignmentItem in selectedBatchAssignmentItems)
                                {
                                    // Runs before each AddCopyAsync call, which picks the numbered
                                    // name from BadgeTypes. Copies made earlier in this loop are
                                    // then taken into account.
                                    await LoadBadgeTypes();

                                    // Maps the ticked dialog entry back to its searched folder by
                                    // Key.
                                    FolderInfo sharedInstanceFolder = sharedInstanceFolders.Where(x => x.Key == batchAssignmentItem.Key).FirstOrDefault();
                                    // Unlike the No path and the plain path, this path assigns no
                                    // access levels to the copy.
                                    BadgeTypeInfo badgeType = await AddCopyAsync(sharedInstanceFolder);

                                    // OfType<object> skips null entries. The dynamic item lets
                                    // item.Item bind at run time for whichever field view model
                                    // type it holds.
                                    foreach (dynamic item in BadgeTypeFields.OfType<object>())
                                    {
                                        // The field entity returned by the server becomes the
                                        // owner of any image attached next.
                                        dynamic entity = await GlobalContext.Client.AddBadgeTypeFieldAsync(badgeType, item.Item);

                                        if (item is BadgeTypeImageFieldViewModel)
                                        {
                                            // Item.CommonName is the source's name here, because
                                            // AddCopyAsync has already restored it. The image is
                                            // therefore labelled with the original name, not the
                                            // copy's numbered one.
                                            await GlobalContext.Client.AddImageToObjectAsync(entity, new ImageInfo()
                                            {
                                                Image = ((BadgeTypeImageFieldViewModel)item).Image.Image,
                                                CommonName = $"{Properties.Resources.Image_for} {Item.CommonName}",
                                                Category = "Image"
                                            });
                                        }
                                    }

                                    // Opens the newly created copy as a new-item document, keyed
                                    // by the server-assigned key.
                                    Messenger.Default.Send(new ShowDocumentRequest()
                                    {
                                        Key = badgeType.Key,
                                        ViewModelFactory = () => GlobalContext.CreateDocumentDataModel(associationViewModel: new AssociationViewModel(badgeType), newItem: true)
                                    });

                                    // Tells views of the chosen shared folder to refresh for the
                                    // new badge type.
                                    Messenger.Default.Send(new RefreshRequired()
                                    {
                                        FolderKey = batchAssignmentItem.Key,
                                        ForType = typeof(BadgeTypeInfo),
                                        ItemKey = badgeType.Key,
                                        CommonName = badgeType.CommonName
                                    });
                                }

                                // IsSaving is set back to false when the loop finishes, or in the
                                // catch block on failure. The same applies to the other copy paths.
                                IsSaving = false;
                                // IsSaving has just changed, so the Close and Delete commands are
                                // told to re-query whether they can execute.
                                RaiseCanExecuteChanged(() => Close());
                                RaiseCanExecuteChanged(() => Delete(null));
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (messageBoxResult == MessageBoxResult.No)
                    {
                        IsSaving = true;

                        // Reloads the badge types so the numbered name chosen in AddCopyAsync
                        // accounts for the current contents.
                        await LoadBadgeTypes();

                        BadgeTypeInfo badgeType = await AddCopyAsync(Folder);

                        // Each access level assigned to the source is linked to the copy under the
                        // "AccessLevel" connection.
                        foreach (AssociationViewModel association in AssignedAccessLevels)
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(badgeType, association.Item, "AccessLevel");
                        }

                        foreach (dynamic item in BadgeTypeFields.OfType<object>())
                        {
                            dynamic entity = await GlobalContext.Client.AddBadgeTypeFieldAsync(badgeType, item.Item);

                            if (item is BadgeTypeImageFieldViewModel)
                            {
                                await GlobalContext.Client.AddImageToObjectAsync(entity, new ImageInfo()
                                {
                                    Image = ((BadgeTypeImageFieldViewModel)item).Image.Image,
                                    CommonName = $"{Properties.Resources.Image_for} {Item.CommonName}",
                                    Category = "Image"
                                });
                            }
                        }

                        Messenger.Default.Send(new ShowDocumentRequest()
                        {
                            Key = badgeType.Key,
                            ViewModelFactory = () => GlobalContext.CreateDocumentDataModel(associationViewModel: new AssociationViewModel(badgeType), newItem: true)
                        });

                        Messenger.Default.Send(new RefreshRequired()
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(BadgeTypeInfo),
                            ItemKey = badgeType.Key,
                            CommonName = badgeType.CommonName
                        });

                        IsSaving = false;
                        RaiseCanExecuteChanged(() => Close());
                        RaiseCanExecuteChanged(() => Delete(null));
                    }

                    // Stops here after the prompt has been handled, so the plain copy below never
                    // runs a second time.
                    return;
                }

                // Reached only when the prompt conditions fail. If there are errors or CanCopy
                // returns false, the method does nothing and gives no message.
                if (!HasErrors && CanCopy())
                {
                    IsSaving = true;

                    await LoadBadgeTypes();

                    // Copies into the folder the edited badge type belongs to.
                    BadgeTypeInfo badgeType = await AddCopyAsync(Folder);

                    foreach (AssociationViewModel association in AssignedAccessLevels)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(badgeType, association.Item, "AccessLevel");
                    }

                    foreach (dynamic item in BadgeTypeFields.OfType<object>())
                    {
                        dynamic entity = await GlobalContext.Client.AddBadgeTypeFieldAsync(badgeType, item.Item);

                        if (item is BadgeTypeImageFieldViewModel)
                        {
                            await GlobalContext.Client.AddImageToObjectAsync(entity, new ImageInfo()
                            {
                                Image = ((BadgeTypeImageFieldViewModel)item).Image.Image,
                                CommonName = $"{Properties.Resources.Image_for} {Item.CommonName}",
                                Category = "Image"
                            });
                        }
                    }

                    // Opens the copy in its own document, as in the other two paths.
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = badgeType.Key,
                        ViewModelFactory = () => GlobalContext.CreateDocumentDataModel(associationViewModel: new AssociationViewModel(badgeType), newItem: true)
                    });

                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BadgeTypeInfo),
                        ItemKey = badgeType.Key,
                        CommonName = badgeType.CommonName
                    });

                    IsSaving = false;
                    RaiseCanExecuteChanged(() => Close());
                    RaiseCanExecuteChanged(() => Delete(null));
                }
            }
            catch (Exception error)
            {
                // Restores the saving state and command availability before the error is shown. A
                // failed copy therefore does not leave the view stuck in saving mode.
                IsSaving = false;
                RaiseCanExecuteChanged(() => Close());
                RaiseCanExecuteChanged(() => Delete(null));
                // The text shown is whatever GlobalContext.HandleException returns for this
                // exception.
                DXMessageBox.Show(GlobalContext.HandleException(error, nameof(BadgeTypeViewModel), nameof(CanCopy)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds Item, as the copy, to the folder, then puts back its own name and monikers whether
        /// the add call returns or throws, so this view keeps showing the source badge type.
        /// </summary>
        private async System.Threading.Tasks.Task<BadgeTypeInfo> AddCopyAsync(FolderInfo folder)
        {
            // The name and monikers are captured before they are changed, so the finally block can
            // put them back.
            string commonName = Item.CommonName;
            MonikerItem[] originalMonikers = Item.Monikers;
            // The copy must go out without the source's monikers and under a numbered name, so the
            // server gets no duplicates.
            Item.Monikers = Array.Empty<MonikerItem>();
            // The new name is derived from the CommonName property and checked against the names
            // in BadgeTypes.
            Item.CommonName = GlobalContext.GetNameWithNumber(CommonName, BadgeTypes.Select(x => x.CommonName));

            try
            {
                // The caller relies on the returned BadgeTypeInfo's Key and CommonName to open and
                // announce the copy.
                return await GlobalContext.Client.AddBadgeTypeAsync(folder, Item);
            }
            finally
            {
                Item.CommonName = commonName;
                Item.Monikers = originalMonikers;
            }
        }
    }
}
