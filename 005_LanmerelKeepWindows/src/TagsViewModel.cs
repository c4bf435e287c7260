/*
 * Lets the user edit the tags of one or more records in a modal dialog and writes the changes to
 * the server. ShowDialog fills the editor with the tags that all records share and then blocks
 * while the view is open. Ok first adds linked records found by CheckConnectedObjects. It then
 * removes the previous tags and adds the chosen ones through UpdateTags, reloads the global tag
 * list, and sends refresh messages for each record and for each folder and type group before it
 * closes the view. PreviousTags is set once when the dialog opens and is what UpdateTags removes,
 * so it must be filled before Ok runs.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class TagsViewModel : ViewModel
    {
        public TagsView TagsView { get; set; }
        private BaseInfo[] KeepObjects { get; set; }
        /// <summary>
        /// An empty list reads back as null, so UpdateTags treats "no tags chosen" the same as
        /// "nothing set"; the setter stores whatever it is given.
        /// </summary>
        public List<Object> Tags { get => GetProperty(() => Tags)?.Any() != true ? null : GetProperty(() => Tags); set => SetProperty(() => Tags, value); }
        public ObservableCollection<String> AvailableTags => GlobalContext.AvailableTags;

        /// <summary>
        /// With exactly one record the caption uses that record's name; with any other count, such
        /// as 3, it shows the number followed by the items label.
        /// </summary>
        public String Caption => Properties.Resources.Tags_for + " " + (KeepObjects != null && KeepObjects.Count() == 1 ? KeepObjects[0].CommonName : $"{KeepObjects.Count()} {Properties.Resources.Items}");

        public static TagsViewModel ShowDialog(BaseInfo[] keepObjects)
        {
            var vm = ViewModelSource.Create<TagsViewModel>();
            vm.KeepObjects = keepObjects;
            // Only tags common to every record count as previous tags; records whose Tags is null
            // are skipped by OfType. If every record has null Tags, there are no previous
            // tags.
            vm.PreviousTags = keepObjects.Select(x => x.Tags).OfType<IEnumerable<String>>().DefaultIfEmpty(Enumerable.Empty<String>()).Aggregate((x, y) => y.Intersect(x)).ToArray();
            vm.Tags = vm.PreviousTags.OfType<Object>().ToList();
            vm.TagsView = new TagsView() { Owner = GlobalContext.MainView };
            vm.TagsView.DataContext = vm;
            // The view is shown modally, so the returned view model already holds the outcome of
            // Ok or Cancel.
            vm.TagsView.ShowDialog();
            return vm;
        }
        private String[] PreviousTags { get; set; }

        public async Task Ok()
        {
            try
            {
                // Linked records are added before updating, so they receive the same tag changes
                // and refresh messages; KeepObjects is replaced by the widened array.
                KeepObjects = await CheckConnectedObjects(KeepObjects);
                await UpdateTags(KeepObjects);
                // The tag list is reloaded only after every update has finished, so newly added
                // tags appear among the suggestions.
                await GlobalContext.LoadAvailableTags();
                foreach (var item in KeepObjects)
                {
                    Messenger.Default.Send(new RefreshRequired { ItemKey = item.Key, Tags = item.Tags?.OfType<Object>().ToList() });
                }
                // Distinct on an anonymous type compares by value, so records that share a folder,
                // refresh type and generic type name produce one message; for example, five people
                // in one folder send a single folder refresh.
                foreach (var grp in KeepObjects.Select(x => new { x.InFolderKey, Type = GlobalContext.GetTypeForRefresh(x.GetType()), GenericTypeName = (x as GenericInfo)?.TypeName }).Distinct())
                {
                    Messenger.Default.Send(new RefreshRequired { FolderKey = grp.InFolderKey, ForType = grp.Type, GenericTypeName = grp.GenericTypeName });
                }
                TagsView.Close();
            }
            catch (Exception e)
            {
                // On any failure the view is not closed, so the user can try again or cancel.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(TagsViewModel), nameof(Ok)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        public void Cancel()
        {
            TagsView.Close();
        }
        /// <summary>
        /// Each record gets its own task, and the records run in parallel. Within a task, every
        /// previous tag is removed first, and then the chosen tags are added one after another.
        /// </summary>
        public async Task UpdateTags(BaseInfo[] baseInfo)
        {
            await Task.WhenAll(baseInfo.Select(b => Task.Run(async () =>
            {
                //Remove all tags first
                if (PreviousTags != null)
                {
                    await Task.WhenAll(PreviousTags.Select(y => Task.Run(async () =>
                    {
                        // The server call is made only when the record still has the tag. The
                        // local copy is cleaned either way, one removal at a time, while the server
                        // calls run in parallel.
                        if (b.Tags?.OfType<String>().Contains(y) == true)
                            await GlobalContext.Client.RemoveTag2Async(b, y);
                        // Removal tasks for the same record run at once, so locking on the record
                        // keeps their read-modify-write of Tags from overwriting each other.
                        lock (b)
                        {
                            if (b.Tags == null)
                                return;
                            var cleaned = b.Tags.ToList();
                            cleaned.Remove(y);
                            b.Tags = cleaned.OfType<String>().ToArray();
                        }
                    })));
                }

                //Save tags
                if(Tags != null)
                {
                    // The additions are sequential because each server reply replaces b.Tags with
                    // the record's updated tags, and the next addition builds on that.
                    foreach (var tag in Tags.OfType<String>())
                    {
                        b.Tags = (await GlobalContext.Client.AddTagAsync(b, tag)).Tags;
                    }
                }
            })));
        }

        /// <summary>
        /// Starts from all of KeepObjects and adds the partner records of the listed types: the
        /// person for a user and the user for a person, the controller and the paired reader or
        /// downstream device for an Isonas device, and the controller or reader for a Safr device.
        /// Records are searched in parallel, so additions to the shared list are locked. Only the
        /// user and person branch skips keys that are already present.
        /// </summary>
        public async Task<BaseInfo[]> CheckConnectedObjects(BaseInfo[] baseInfo)
        {
            var completeCollection = KeepObjects.ToList();
            await Task.WhenAll(baseInfo.Where(x => x is PersonInfo || x is UserInfo || x is IsonasReaderInfo || x is IsonasDownstreamInfo || x is IsonasRC04Info || x is SafrControllerInfo || x is SafrReaderInfo).Select(b => Task.Run(async () =>
            {
                // A failing lookup ends the search for that record without stopping the others,
                // and anything it had already added stays in the list.
                try
                {
                    //User<->Person
                    if (b is UserInfo || b is PersonInfo)
                    {
                        var connectedObject = b is UserInfo ? (BaseInfo)await GlobalContext.Client.GetPersonByUserAsync(b as UserInfo) : await GlobalContext.Client.GetUserByPersonAsync(b as PersonInfo);
                        lock (completeCollection)
                            if (!completeCollection.Any(x => x.Key == connectedObject.Key))
                                completeCollection.Add(connectedObject);
                    }

                    //IsonasReaderInfo <-> IsonasDownstreamInfo
                    if (b is IsonasReaderInfo)
                    {
                        // SingleOrDefault takes the one connected RC controller, or null when
                        // there is none.
                        var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(b))?.SingleOrDefault(d => d is IsonasRCInfo);
                        if (controller != null)
                            lock (completeCollection) completeCollection.Add(controller);
                        var downstream = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasDownstreamInfo>(controller, "Controller")).SingleOrDefault();
                        if (downstream != null)
                            lock (completeCollection) completeCollection.Add(downstream);
                    }
                    else if (b is IsonasDownstreamInfo)
                    {
                        var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(b))?.SingleOrDefault(d => d is IsonasRCInfo);
                        if (controller != null)
                            lock (completeCollection) completeCollection.Add(controller);
                        var reader = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasReaderInfo>(controller, "Controller")).SingleOrDefault();
                        if (reader != null)
                            lock (completeCollection) completeCollection.Add(reader);
                    }
                    else if (b is IsonasRC04Info)
                    {
                        var autogeneratedReader = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasReaderInfo>(b, "Controller")).SingleOrDefault();
                        if (autogeneratedReader != null)
                            lock (completeCollection) completeCollection.Add(autogeneratedReader);
                        var downstream = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasDownstreamInfo>(b, "Controller")).SingleOrDefault();
                        if (downstream != null)
                            lock (completeCollection) completeCollection.Add(downstream);
                    }
                    else if (b is SafrControllerInfo)
                    {
                        var autogeneratedSafrReader = (await GlobalContext.Client.GetReferencingObjectsAsync<SafrReaderInfo>(b, "Controller")).SingleOrDefault();
                        if (autogeneratedSafrReader != null)
                            lock (completeCollection) completeCollection.Add(autogeneratedSafrReader);
                    }
                    if (b is SafrReaderInfo)
                    {
                        var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(b))?.SingleOrDefault(d => d is SafrControllerInfo);
                        if (controller != null)
                            lock (completeCollection) completeCollection.Add(controller);
                    }
                }
                catch (Exception)
                {
                }
            })));
            // The result holds the original records first, followed by the linked records in the
            // order their tasks finished.
            return completeCollection.ToArray();
        }
    }
}
