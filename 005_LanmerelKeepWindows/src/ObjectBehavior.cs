/*
 * Sends access-control commands for door hardware as published events, and shows the Yes/No and
 * summary message boxes used around batch hardware operations. Each command handler takes a
 * BaseInfo, finds the related controller or reader through the client, checks it, and calls
 * GlobalContext.Client.PublishEventAsync with a moniker naming the command, a UTC timestamp, an
 * anonymous payload and object links tagged "Controller" and "Reader". Most handlers first fill
 * the shared Folder property from the object's InFolderHref when HasFolder is false, so later
 * calls reuse that folder. The iStar handlers publish into Folder as it stands and do not load it
 * themselves.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using Lanmerel.Keep.Windows.Properties;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Net.Http;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        private Action defaultAction;

        /// <summary>
        /// Asks the user to confirm a batch action and returns true only when Yes is chosen;
        /// closing the box or choosing No gives false. The body puts the requested count and
        /// hardware type before the resource text, so with RequestedCount 5 and HardwareType
        /// "Reader" it starts with "5 Reader " and ends with the action name.
        /// </summary>
        private bool ConfirmBatchHardwareOperation(BatchHardwareExecutionResults mo)
        {
            return MessageBoxResult.Yes == DXMessageBox.Show(
                $"{mo.RequestedCount} {mo.HardwareType} {Resources.Batch_HW_confirm_action_body}? {mo.Action}\n\n" +
                $"{Resources.Batch_HW_confirm_note} {mo.Action}",
                $"{Resources.Batch_HW_confirm_action_caption} {mo.Action}",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
        }

        /// <summary>
        /// Reports the outcome of a batch hardware operation in one informational box: a line with
        /// the success count, then a failure section only when something failed.
        /// </summary>
        private void DisplayBatchHardwareOperationResults(BatchHardwareExecutionResults mo)
        {
            // The failure section is added only when Failures is above zero; for 0 or a negative
            // count it is the empty string. For example, Successes 4 and Failures 1 give the sent
            // line with 4, then the failure line with 1 and the note about logs.
            var failureMessage = mo.Failures <= 0
                ? ""
                : $"{mo.HardwareType} {Resources.Batch_HW_results_fail} {mo.Failures}.\n\n" +
                  Resources.Batch_HW_results_body_review_logs;

            // The caption repeats the action and the requested count, so a run where some items
            // succeeded and some failed still shows how many were asked for.
            DXMessageBox.Show(
                $"{mo.HardwareType} {Resources.Batch_HW_results_sent} {mo.Successes} \n" +
                failureMessage,
                $"{mo.Action} {Resources.Batch_HW_results_caption_attempted_for} {mo.RequestedCount} {mo.HardwareType}",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        /// <summary>
        /// Publishes a pulse command for a Dorvevia reader; the reader must be a DorveviaReaderInfo
        /// or the casts throw InvalidCastException.
        /// </summary>
        private async Task Pulse_DorveviaReaderInfo(BaseInfo reader)
        {
            // Loads the folder from the reader's InFolderHref once; after that HasFolder is
            // expected to be true and later handlers skip the request.
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }

            // Unlike the other Dorvevia handlers, the reader itself is passed as the third
            // argument and no controller is looked up; nothing is published when the check returns
            // false.
            if (await GlobalContext.IsValidTarget(null,null, (DorveviaReaderInfo)reader))
            {
                // The controller link comes from the reader's own ObjectLinks, and Single throws
                // if there is no link with the "Controller" relation or more than one.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-pulse" }, DateTime.UtcNow,
                    new
                    {
                        ReaderCommonName = reader.CommonName,
                        ReaderKey = reader.Key,
                        ControllerCommonName = ((DorveviaReaderInfo)reader).ControllerCommonName,
                        ControllerKey = ((DorveviaReaderInfo)reader).ControllerKey
                    },
                    reader.ObjectLinks.Single(x => x.Relation == "Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes an online-mode command for a Dorvevia reader after finding its controller
        /// through the "Controller" connection.
        /// </summary>
        private async Task OnlineMode_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }


            // Fetches the objects connected to the reader under the "Controller" relation; the
            // list may hold objects of other types.
            IEnumerable<BaseInfo> l = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            // Keeps only ControllerInfo entries; SingleOrDefault gives null when there are none
            // and throws when there are two or more.
            ControllerInfo controller = l.OfType<ControllerInfo>().SingleOrDefault();


            // The event is published only when GlobalContext.IsValidTarget accepts the controller
            // found above.
            if (await GlobalContext.IsValidTarget(controller,null, null))
            {
                // The payload carries the reader's current DorveviaReaderAccessMethod, whereas the
                // unlock and lockdown handlers send a fixed enum value instead.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-onlineMode" }, DateTime.UtcNow,
                    new
                    {
                        ReaderCommonName = reader.CommonName,
                        ReaderKey = reader.Key,
                        ReaderAccessMethod = ((DorveviaReaderInfo)reader).DorveviaReaderAccessMethod,
                        ControllerCommonName = ((DorveviaReaderInfo)reader).ControllerCommonName,
                        ControllerKey = ((DorveviaReaderInfo)reader).ControllerKey

                    },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes an unlock command for a Dorvevia reader, following the same folder, controller
        /// lookup and validity check as the online-mode handler.
        /// </summary>
        private async Task Unlock_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }


            IEnumerable<BaseInfo> l = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            ControllerInfo controller = l.OfType<ControllerInfo>().SingleOrDefault();


            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                // ReaderAccessMethod is always DorveviaReaderAccessMethods.Unlock here, whatever
                // the reader's stored access method is.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-unlock" }, DateTime.UtcNow,
                    new
                    {
                        ReaderCommonName = reader.CommonName,
                        ReaderKey = reader.Key,
                        ReaderAccessMethod = DorveviaReaderAccessMethods.Unlock,
                        ControllerCommonName = ((DorveviaReaderInfo)reader).ControllerCommonName,
                        ControllerKey = ((DorveviaReaderInfo)reader).ControllerKey

                    },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes a lockdown command for a Dorvevia reader after the same folder load,
        /// controller lookup and validity check.
        /// </summary>
        private async Task LockDown_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }


            IEnumerable<BaseInfo> l = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            ControllerInfo controller = l.OfType<ControllerInfo>().SingleOrDefault();




            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                // ReaderAccessMethod is fixed to DorveviaReaderAccessMethods.LockDown in the
                // payload.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-lockDown" }, DateTime.UtcNow,
                    new
                    {
                        ReaderCommonName = reader.CommonName,
                        ReaderKey = reader.Key,
                        ReaderAccessMethod = DorveviaReaderAccessMethods.LockDown,
                        ControllerCommonName = ((DorveviaReaderInfo)reader).ControllerCommonName,
                        ControllerKey = ((DorveviaReaderInfo)reader).ControllerKey

                    },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes a reset command for a Dorvevia reader once its controller passes the validity
        /// check.
        /// </summary>
        private async Task Reset_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }


            IEnumerable<BaseInfo> l = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            ControllerInfo controller = l.OfType<ControllerInfo>().SingleOrDefault();




            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                // The reset payload has no ReaderAccessMethod field, only the reader and
                // controller names and keys.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-reset" }, DateTime.UtcNow,
                    new
                    {
                        ReaderCommonName = reader.CommonName,
                        ReaderKey = reader.Key,
                        ControllerCommonName = ((DorveviaReaderInfo)reader).ControllerCommonName,
                        ControllerKey = ((DorveviaReaderInfo)reader).ControllerKey

                    },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }

        /// <summary>
        /// Sends a request to mask the door-forced-open alarm for a Dorvevia reader, but only when
        /// it is not already masked.
        /// </summary>
        private async Task Mask_Door_Forced_Open_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }            

            var controllerRef = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            var controller = controllerRef.OfType<ControllerInfo>().SingleOrDefault();
            

            var readerInfo = (DorveviaReaderInfo)reader;
            // The reader's Status must be a non-null ReaderStatusItem; the cast throws for any
            // other type.
            var status = (ReaderStatusItem)readerInfo.Status;


            // A null MaskDoorForcedOpen counts as not masked, so null or false sends "Mask" and
            // true sends nothing; a missing controller also sends nothing, with no IsValidTarget
            // call.
            if (controller != null && !(status.MaskDoorForcedOpen ?? false))
            {
                // Masking and unmasking share the "dorvevia:forced-open-masking" nickname; only
                // the Status field, "Mask" or "Unmask", tells them apart.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:forced-open-masking" }, DateTime.UtcNow,
                    new
                    {
                        ControllerCommonName = readerInfo.ControllerCommonName,
                        ControllerKey = readerInfo.ControllerKey,
                        ReaderCommonName = readerInfo.CommonName,
                        ReaderKey = readerInfo.Key,
                        Status = "Mask"
                    },
                    controller.AsObjectLink("Controller"), readerInfo.AsObjectLink("Reader"));
            }
                
        }

        /// <summary>
        /// Sends a request to mask the door-held-open alarm, using the same pattern as the
        /// forced-open handler but reading MaskDoorHeldOpen.
        /// </summary>
        private async Task Mask_Door_Held_Open_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }
            
            var controllerRef = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            var controller = controllerRef.OfType<ControllerInfo>().SingleOrDefault();
            
            var readerInfo = (DorveviaReaderInfo)reader;
            var status = (ReaderStatusItem)readerInfo.Status;


            // Sends "Mask" when the flag is null or false and the controller was found; a true
            // flag skips publishing.
            if (controller != null && !(status.MaskDoorHeldOpen ?? false))
            { 
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:held-open-masking" }, DateTime.UtcNow,
                    new
                    {
                        ControllerCommonName = readerInfo.ControllerCommonName,
                        ControllerKey = readerInfo.ControllerKey,
                        ReaderCommonName = readerInfo.CommonName,
                        ReaderKey = readerInfo.Key,
                        Status = "Mask"
                    },
                    controller.AsObjectLink("Controller"), readerInfo.AsObjectLink("Reader"));
            }
        }

        /// <summary>
        /// Sends a request to unmask the door-forced-open alarm, only when the reader's status
        /// shows it masked.
        /// </summary>
        private async Task UnMask_Door_Forced_Open_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }
            

            var controllerRef = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            var controller = controllerRef.OfType<ControllerInfo>().SingleOrDefault();
            

            var readerInfo = (DorveviaReaderInfo)reader;
            var status = (ReaderStatusItem)readerInfo.Status;


            // This is the reverse of the mask test: only an explicit true flag publishes, so null
            // or false leaves the alarm as it is.
            if (controller != null && (status.MaskDoorForcedOpen ?? false))
            {
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:forced-open-masking" }, DateTime.UtcNow,
                    new
                    {
                        ControllerCommonName = readerInfo.ControllerCommonName,
                        ControllerKey = readerInfo.ControllerKey,
                        ReaderCommonName = readerInfo.CommonName,
                        ReaderKey = readerInfo.Key,
                        Status = "Unmask"
                    },
                    controller.AsObjectLink("Controller"), readerInfo.AsObjectLink("Reader"));
            }
        }

        /// <summary>
        /// Sends a request to unmask the door-held-open alarm under the held-open masking nickname.
        /// </summary>
        private async Task UnMask_Door_Held_Open_DorveviaReaderInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }

            var controllerRef = await GlobalContext.Client.GetConnectedObjectsAsync((DorveviaReaderInfo)reader, "Controller");
            var controller = controllerRef.OfType<ControllerInfo>().SingleOrDefault();
            
            var readerInfo = (DorveviaReaderInfo)reader;
            var status = (ReaderStatusItem)readerInfo.Status;

            // Publishes "Unmask" only when a controller was found and MaskDoorHeldOpen is exactly
            // true.
            if (controller != null && (status.MaskDoorHeldOpen ?? false))
            {
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:held-open-masking" }, DateTime.UtcNow,
                    new
                    {
                        ControllerCommonName = readerInfo.ControllerCommonName,
                        ControllerKey = readerInfo.ControllerKey,
                        ReaderCommonName = readerInfo.CommonName,
                        ReaderKey = readerInfo.Key,
                        Status = "Unmask"
                    },
                    controller.AsObjectLink("Controller"), readerInfo.AsObjectLink("Reader"));
            }
        }

        /// <summary>
        /// Publishes a pulse for an iStar reader; the controller's own CommonName and Key go in the
        /// payload rather than fields stored on the reader.
        /// </summary>
        private async Task Pulse_iStarReader(BaseInfo reader)
        {
            // Looks up the reader's "Controller" connections and keeps only the
            // iStarControllerInfo, with SingleOrDefault throwing if there are several.
            var assocControllerRef = await GlobalContext.Client.GetConnectedObjectsAsync(reader, "Controller");
            var controller = assocControllerRef.OfType<iStarControllerInfo>().SingleOrDefault();


            // Folder is used as already set, because this handler does not load it.
            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                // The iStar commands use "com.lanmerel.ac.commands" as both the event stream and
                // the moniker namespace, and only the nickname changes per command.
                await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "pulse" }, DateTime.UtcNow,
                    new { ReaderCommonName = reader.CommonName, ReaderKey = reader.Key, ControllerCommonName = controller.CommonName, ControllerKey = controller.Key },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes an online-mode command for an iStar reader with the same payload shape as the
        /// pulse.
        /// </summary>
        private async Task OnlineMode_iStarReader(BaseInfo reader)
        {
            var assocControllerRef = await GlobalContext.Client.GetConnectedObjectsAsync(reader, "Controller");
            var controller = assocControllerRef.OfType<iStarControllerInfo>().SingleOrDefault();


            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                await GlobalContext.Client.PublishEventAsync(Folder,"com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "onlineMode" }, DateTime.UtcNow,
                    new { ReaderCommonName = reader.CommonName, ReaderKey = reader.Key, ControllerCommonName = controller.CommonName, ControllerKey = controller.Key },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        /// <summary>
        /// Publishes an unlock command for an iStar reader after the controller passes the validity
        /// check.
        /// </summary>
        private async Task Unlock_iStarReader(BaseInfo reader)
        {

            var assocControllerRef = await GlobalContext.Client.GetConnectedObjectsAsync(reader, "Controller");
            var controller = assocControllerRef.OfType<iStarControllerInfo>().SingleOrDefault();

            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "unlock" }, DateTime.UtcNow,
                    new { ReaderCommonName = reader.CommonName, ReaderKey = reader.Key, ControllerCommonName = controller.CommonName, ControllerKey = controller.Key },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }

        /// <summary>
        /// Publishes a lockdown command for an iStar reader; the payload has no access-method
        /// field.
        /// </summary>
        private async Task LockDown_iStarReader(BaseInfo reader)
        {

            var assocControllerRef = await GlobalContext.Client.GetConnectedObjectsAsync(reader, "Controller");
            var controller = assocControllerRef.OfType<iStarControllerInfo>().SingleOrDefault();

            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "lockDown" }, DateTime.UtcNow,
                    new { ReaderCommonName = reader.CommonName, ReaderKey = reader.Key, ControllerCommonName = controller.CommonName, ControllerKey = controller.Key },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
        
        /// <summary>
        /// Publishes a reset command for an iStar reader using the same lookup and checks as the
        /// other iStar handlers.
        /// </summary>
        private async Task Reset_iStarReader(BaseInfo reader)
        {

            var assocControllerRef = await GlobalContext.Client.GetConnectedObjectsAsync(reader, "Controller");
            var controller = assocControllerRef.OfType<iStarControllerInfo>().SingleOrDefault();

            if (await GlobalContext.IsValidTarget(controller, null, null))
            {
                await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "reset" }, DateTime.UtcNow,
                    new { ReaderCommonName = reader.CommonName, ReaderKey = reader.Key, ControllerCommonName = controller.CommonName, ControllerKey = controller.Key },
                    controller.AsObjectLink("Controller"), reader.AsObjectLink("Reader"));
            }
        }
            
        /// <summary>
        /// Publishes a pulse when the argument is the controller side: the Isonas reader is found
        /// from the objects that refer to it.
        /// </summary>
        private async Task Pulse_IsonasRCInfo(BaseInfo reader)
        {
            if (!HasFolder)
            {
                Folder = await GlobalContext.Client.GetFolderAsync(reader.InFolderHref);
            }

            // Finds the IsonasReaderInfo objects that point at this object through "Controller";
            // SingleOrDefault throws if more than one refers to it.
            IsonasReaderInfo assocDoor = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasReaderInfo>(reader, "Controller")).SingleOrDefault();
            if (assocDoor == null)
            {
                // With no referencing reader nothing is published and the method ends quietly.
                return;
            }



            // The roles swap here: the referencing reader fills the Reader fields and the passed
            // object fills the Controller fields, and only a single "Controller" link is attached.
            await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "pulse" }, DateTime.UtcNow,
                new { ReaderCommonName = assocDoor.CommonName, ReaderKey = assocDoor.Key, ControllerCommonName = reader.CommonName, ControllerKey = reader.Key },
                reader.AsObjectLink("Controller"));
        }
    }
}
