/*
 * Implements the menu actions a WPF behavior offers for a selected object: adding, editing,
 * deleting and viewing devices, ports, connectors, report items and automation actions, plus
 * asking the server to run button refreshes and procedures. Add and edit handlers resolve a folder
 * and open the matching editor dialog with it. Delete handlers ask for confirmation and then call
 * GlobalContext.Client. Execute handlers call the client and post a notification, and view
 * handlers build a view model and broadcast it on the default WeakReferenceMessenger. The handlers
 * read the behavior's Folder, Object, File, Button, Procedures and cronjob members, and
 * modifyElevatorFloor also writes Folder. All handlers return void, so callers fire and forget;
 * the ones with try blocks route every failure through GlobalContext.HandleException into a modal
 * DXMessageBox.
 */
using DevExpress.Mvvm.API;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Window;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        #region Add Events

        /// <summary>
        /// Menu handler for adding a door. It resolves the target folder through getFolder and
        /// opens the door dialog with that folder and no existing object. Because it is async void,
        /// the menu call returns at the first await and nothing can await its completion, so the
        /// try/catch is the only place its errors show up.
        /// </summary>
        async void addDoor()
        {
            try
            {
                // The folder lookup runs before the dialog, so a failing lookup skips the dialog
                // entirely and goes straight to the catch.
                var folder = await getFolder();
                // Passing only the folder is what separates adding from editing; modifyDoor calls
                // the same ShowDialogAsync with the existing door as a second argument.
                await DoorViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                // Each handler in this region reports failures the same way. HandleException turns
                // the exception into the text of a modal error box with a single OK button, and
                // the handler then ends without retrying or rethrowing.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same add flow as addDoor, using the door sensor dialog. The folder from getFolder is
        /// passed on as is, so a null result reaches DoorSensorViewModel unchanged.
        /// </summary>
        async void addDoorSensor()
        {
            try
            {
                var folder = await getFolder();
                await DoorSensorViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the elevator dialog for a new elevator in the folder from getFolder. Unlike the
        /// modify handlers, it has no fallback to the Folder field.
        /// </summary>
        async void addElevator()
        {
            try
            {
                var folder = await getFolder();
                await ElevatorViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Floors are added through AddElevatorFloorViewModel, a different view model from the
        /// ModifyElevatorFloorViewModel that modifyElevatorFloor opens. The add path awaits its
        /// dialog, while the modify path calls a ShowDialog that returns no task.
        /// </summary>
        async void addElevatorFloor()
        {
            try
            {
                var folder = await getFolder();
                await AddElevatorFloorViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the input dialog for a new input. The folder result goes straight to the dialog
        /// with no null fallback.
        /// </summary>
        async void addInput()
        {
            try
            {
                var folder = await getFolder();
                await InputViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the output dialog for a new output in the folder from getFolder; errors from
        /// either await end in the shared error box.
        /// </summary>
        async void addOutput()
        {
            try
            {
                var folder = await getFolder();
                await OutputViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The only add handler that checks the behavior's Object before resolving a folder.
        /// </summary>
        async void addReportItem()
        {
            try
            {
                // With no object selected, this deliberately throws so that the catch shows the
                // SelectFolderError resource text through HandleException. getFolder and the
                // dialog are then never reached.
                if (Object == null)
                    throw new Exception(Keep.Windows.Properties.Resources.SelectFolderError);

                var folder = await getFolder();
                await ReportItemViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the server dialog for a new server under the resolved folder.
        /// </summary>
        async void addServer()
        {
            try
            {
                var folder = await getFolder();
                await ServerViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the controlled port dialog for a new port; the same view model edits existing
        /// ports in modifyServiceControlledPort.
        /// </summary>
        async void addServiceControlledPort()
        {
            try
            {
                var folder = await getFolder();
                await ServiceControlledPortViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT server dialog with just the folder, creating rather than editing.
        /// </summary>
        async void addMqttServer()
        {
            try
            {
                var folder = await getFolder();
                await MqttServerViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT client dialog for a new client in the resolved folder.
        /// </summary>
        async void addMqttClient()
        {
            try
            {
                var folder = await getFolder();
                await MqttClientViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the secure listen port dialog for a new port.
        /// </summary>
        async void addServiceSecureListenPort()
        {
            try
            {
                var folder = await getFolder();
                await ServiceSecureListenPortViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the passthrough port dialog for a new port.
        /// </summary>
        async void addServicePassthroughPort()
        {
            try
            {
                var folder = await getFolder();
                await ServicePassthroughPortViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the virtual port dialog for a new port in the resolved folder.
        /// </summary>
        async void addServiceVirtualPort()
        {
            try
            {
                var folder = await getFolder();
                await ServiceVirtualPortViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the relay-driven device dialog for a new device.
        /// </summary>
        async void addRelayDrivenDevice()
        {
            try
            {
                var folder = await getFolder();
                await RelayDrivenDeviceViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the TLS connector dialog for a new connector.
        /// </summary>
        async void addServiceConnectorTLS()
        {
            try
            {
                var folder = await getFolder();
                await ServiceConnectorTLSViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the WebSocket server connector dialog for a new connector.
        /// </summary>
        async void addServiceConnectorWebSocketServer()
        {
            try
            {
                var folder = await getFolder();
                await ServiceConnectorWebSocketServerViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Adds a connection. It is the only add handler that may replace the folder before the
        /// dialog sees it.
        /// </summary>
        async void addConnection()
        {
            try
            {
                var folder = await getFolder();

                // When File is anything other than a DataFolderInfo, including null, the dialog
                // gets the folder returned by folder.FixIds() instead of the one from getFolder.
                // When File is a DataFolderInfo, the folder passes through untouched.
                // modifyConnection has no such step.
                if (File is not DataFolderInfo)
                    folder = folder.FixIds();

                await ConnectionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT storage action dialog. The Add-prefixed view model is reused by
        /// modifyMqttStorageAction for editing, with the action as a second argument.
        /// </summary>
        async void addMqttStorageAction()
        {
            try
            {
                var folder = await getFolder();
                await AddMqttStorageActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT publish action dialog for a new action; editing reuses
        /// AddMqttPublishActionViewModel.
        /// </summary>
        async void addMqttPublishAction()
        {
            try
            {
                var folder = await getFolder();
                await AddMqttPublishActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT subscribe action dialog for a new action in the resolved folder.
        /// </summary>
        async void addMqttSubscribeAction()
        {
            try
            {
                var folder = await getFolder();
                await AddMqttSubscribeActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the MQTT unsubscribe action dialog for a new action.
        /// </summary>
        async void addMqttUnsubscribeAction()
        {
            try
            {
                var folder = await getFolder();
                await AddMqttUnsubscribeActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the send-report action dialog for a new action.
        /// </summary>
        async void addSendReportAction()
        {
            try
            {
                var folder = await getFolder();
                await AddSendReportActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the SMTP email action dialog for a new action in the resolved folder.
        /// </summary>
        async void addSendSmtpEmailMessageAction()
        {
            try
            {
                var folder = await getFolder();
                await AddSendSmtpEmailMessageActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the text-message action dialog with only the folder, which creates a new action of
        /// that kind.
        /// </summary>
        async void addSendWhatsAppGupShupTextMessageAction()
        {
            try
            {
                var folder = await getFolder();
                await AddSendWhatsAppGupShupTextMessageActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the SMS action dialog for a new action; modifySendTwilioSmsAction reuses the same
        /// view model.
        /// </summary>
        async void addSendTwilioSmsAction()
        {
            try
            {
                var folder = await getFolder();
                await AddSendTwilioSmsActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the zone arm/disarm action dialog for a new action.
        /// </summary>
        async void addZoneArmDisarmAction()
        {
            try
            {
                var folder = await getFolder();
                await AddZoneArmDisarmActionViewModel.ShowDialogAsync(folder);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion

        #region Execute Events

        /// <summary>
        /// Asks the server to run the holiday refresh for the button held in the Button element's
        /// Tag. The outcome is reported as a notification rather than a dialog.
        /// </summary>
        async void executeHolidayRefresh()
        {
            try
            {
                // A Tag that is null or not a ButtonInfo ends the handler silently, with no server
                // call and no message.
                if (Button.Tag is not ButtonInfo button)
                    return;
                // The button is sent as its object key, together with the execution type that
                // selects which refresh runs. The other execute handlers below differ only in that
                // type.
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.HolidayRefresh);
                // Only Code 1 counts as success. For example, Code 1 with Message "Done" on a
                // button whose CommonName is "Lobby" posts a Success notification whose text is
                // "Lobby", a CRLF line break, then "Done". Any other code, such as 0 or 2, posts
                // the same text under the Error title.
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });

                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                // Exceptions from ExecuteButtonAsync land here and show the modal error box
                // instead of a notification. A call that throws therefore looks different to the
                // user from one the server answers with a non-1 code.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, with the credential refresh execution type.
        /// </summary>
        async void executeDorveviaCredentialRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaCredentialRefresh);
                // As in every execute handler, the notification title alone tells success from
                // failure; the text is always CommonName, a line break, then the server message.
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, requesting an elevator status refresh for the tagged
        /// button.
        /// </summary>
        async void executeDorveviaElevatorStatusRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                // Only the ButtonExecutionType member changes from the previous handler; the key,
                // result check and notifications are identical.
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaElevatorStatusRefresh);
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, requesting a reader status refresh.
        /// </summary>
        async void executeDorveviaReaderStatusRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaReaderStatusRefresh);
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, requesting an input status refresh.
        /// </summary>
        async void executeDorveviaInputStatusRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaInputStatusRefresh);
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, requesting an output status refresh.
        /// </summary>
        async void executeDorveviaOutputStatusRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaOutputStatusRefresh);
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as executeHolidayRefresh, requesting a license status refresh for the tagged
        /// button.
        /// </summary>
        async void executeDorveviaVARLicenseStatusRefresh()
        {
            try
            {
                if (Button.Tag is not ButtonInfo button)
                    return;
                var r = await GlobalContext.Client.ExecuteButtonAsync(button.AsObjectKeyInfo(), ButtonExecutionType.DorveviaVARLicenseStatusRefresh);
                if (r.Code == 1)
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Success) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
                else
                    WeakReferenceMessenger.Default.Send(new ShowNotificationMessage(Keep.Windows.Properties.Resources.Error) { Text = $"{((BaseInfo)button).CommonName}\r\n{r.Message}" });
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Publishes one activate-procedure command per entry in Procedures, all carrying the
        /// CommonName of the given access level. Each command carries the current folder, a fixed
        /// channel name and moniker, a UTC time read separately for each procedure, and an
        /// anonymous payload with Activate set to true, the procedure Key and its controller key.
        /// It also carries the procedure's Controller link and the procedure itself as a Procedure
        /// link.
        /// </summary>
        async void executeProcedure(AccessLevelInfo i)
        {
            try
            {
                // Task.WhenAll starts every publish before awaiting, and with an empty Procedures
                // it completes at once without sending anything. Both controller lookups use
                // SingleOrDefault over the links whose Relation is "Controller". No such link
                // gives the default value; two or more throw while the tasks are being built, so
                // procedures after that one are never published. If one publish fails, the others
                // still run and the await rethrows into the catch, so some commands may already be
                // out when the error appears.
                await Task.WhenAll(Procedures.Select(x =>
                    GlobalContext.Client.PublishEventAsync(GlobalContext.CurrentFolder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-activateProcedure"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            Activate = true,
                            AccessLevel = i.CommonName,
                            Key = x.Key,
                            ControllerKey = x.ObjectLinks.Where(y => y.Relation == "Controller").Select(y => y.LinkedObjectKey).SingleOrDefault()
                        },
                        x.ObjectLinks.SingleOrDefault(y => y.Relation == "Controller"),
                        x.AsObjectLink("Procedure"))));
            }
            catch (Exception ex)
            {
                // Errors from building the publish tasks and from awaiting them both arrive here.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        #endregion

        #region Modify Events

        /// <summary>
        /// Opens the door dialog on an existing door. The folder comes from getFolder and falls
        /// back to the Folder field when that returns null.
        /// </summary>
        async void modifyDoor(DoorInfo door)
        {
            try
            {
                // For example, a null from getFolder with Folder already set passes Folder to the
                // dialog; if both are null, the dialog gets null.
                var folder = await getFolder() ?? Folder;
                await DoorViewModel.ShowDialogAsync(folder, door);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing door sensor with the same getFolder-then-Folder rule as modifyDoor.
        /// </summary>
        async void modifyDoorSensor(DoorSensorInfo door)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await DoorSensorViewModel.ShowDialogAsync(folder, door);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing elevator. The parameter is named door but holds the ElevatorInfo
        /// passed to ElevatorViewModel.
        /// </summary>
        async void modifyElevator(ElevatorInfo door)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ElevatorViewModel.ShowDialogAsync(folder, door);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a floor with a different folder rule from the other modify handlers: it consults
        /// HasFolder instead of getFolder, and stores what it loads in the shared Folder field.
        /// </summary>
        async void modifyElevatorFloor(FloorInfo floor)
        {
            try
            {
                // When HasFolder is false, the folder is fetched from the server by the
                // InFolderHref of Object and kept in Folder, so later handlers that read Folder
                // see it too. A null Object fails here with a NullReferenceException, which the
                // catch reports.
                if (!HasFolder)
                    Folder = await GlobalContext.Client.GetFolderAsync(((BaseInfo)Object).InFolderHref);
                // Unlike the other edit handlers, this dialog call is not awaited and returns no
                // task; anything it throws still reaches the catch below.
                ModifyElevatorFloorViewModel.ShowDialog(Folder, floor);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing input in the resolved folder, or in Folder when getFolder yields null.
        /// </summary>
        async void modifyInput(InputInfo input)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await InputViewModel.ShowDialogAsync(folder, input);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing output under the same folder fallback.
        /// </summary>
        async void modifyOutput(OutputInfo output)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await OutputViewModel.ShowDialogAsync(folder, output);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing report item with ReportItemViewModel, the view model addReportItem
        /// uses. Unlike the add path, no Object check is made here.
        /// </summary>
        async void modifyReportItem(ReportItemInfo reportitem)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ReportItemViewModel.ShowDialogAsync(folder, reportitem);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing server, falling back to Folder when getFolder yields null.
        /// </summary>
        async void modifyServer(ServerInfo server)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServerViewModel.ShowDialogAsync(folder, server);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing controlled port.
        /// </summary>
        async void modifyServiceControlledPort(ServiceControlledPortInfo port)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServiceControlledPortViewModel.ShowDialogAsync(folder, port);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing MQTT server with the same view model that creates one.
        /// </summary>
        async void modifyMqttServer(MqttServerInfo server)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await MqttServerViewModel.ShowDialogAsync(folder, server);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing MQTT client.
        /// </summary>
        async void modifyMqttClient(MqttClientInfo client)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await MqttClientViewModel.ShowDialogAsync(folder, client);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing secure listen port.
        /// </summary>
        async void modifyServiceSecureListenPort(ServiceSecureListenPortInfo port)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServiceSecureListenPortViewModel.ShowDialogAsync(folder, port);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing passthrough port.
        /// </summary>
        async void modifyServicePassthroughPort(ServicePassthroughPortInfo port)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServicePassthroughPortViewModel.ShowDialogAsync(folder, port);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing virtual port.
        /// </summary>
        async void modifyServiceVirtualPort(ServiceVirtualPortInfo port)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServiceVirtualPortViewModel.ShowDialogAsync(folder, port);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing relay-driven device.
        /// </summary>
        async void modifyRelayDrivenDevice(RelayDrivenDeviceInfo device)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await RelayDrivenDeviceViewModel.ShowDialogAsync(folder, device);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing TLS connector.
        /// </summary>
        async void modifyServiceConnectorTLS(ServiceConnectorTLSInfo connector)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServiceConnectorTLSViewModel.ShowDialogAsync(folder, connector);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an existing WebSocket server connector.
        /// </summary>
        async void modifyServiceConnectorWebSocketServer(ServiceConnectorWebSocketServerInfo connector)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ServiceConnectorWebSocketServerViewModel.ShowDialogAsync(folder, connector);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a connection. The folder is passed as resolved, with no FixIds step as in
        /// addConnection.
        /// </summary>
        async void modifyConnection(ConnectionInfo connection)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await ConnectionViewModel.ShowDialogAsync(folder, connection);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a storage action through AddMqttStorageActionViewModel; the second argument turns
        /// the add dialog into an edit.
        /// </summary>
        async void modifyMqttStorageAction(MqttStorageActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddMqttStorageActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a publish action through the Add-prefixed view model, with the existing action as
        /// the second argument.
        /// </summary>
        async void modifyMqttPublishAction(MqttPublishActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddMqttPublishActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a subscribe action, reusing the add view model with the action supplied.
        /// </summary>
        async void modifyMqttSubscribeAction(MqttSubscribeActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddMqttSubscribeActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an unsubscribe action, reusing the add view model.
        /// </summary>
        async void modifyMqttUnsubscribeAction(MqttUnsubscribeActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddMqttUnsubscribeActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a send-report action, reusing the add view model.
        /// </summary>
        async void modifySendReportAction(SendReportActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddSendReportActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an SMTP email action, reusing the add view model.
        /// </summary>
        async void modifySendSmtpEmailMessageAction(SendSmtpEmailMessageActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddSendSmtpEmailMessageActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits an SMS action, reusing the add view model with the action supplied.
        /// </summary>
        async void modifySendTwilioSmsAction(SendTwilioSmsActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddSendTwilioSmsActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Edits a zone arm/disarm action, reusing the add view model.
        /// </summary>
        async void modifyZoneArmDisarmAction(ZoneArmDisarmActionInfo action)
        {
            try
            {
                var folder = await getFolder() ?? Folder;
                await AddZoneArmDisarmActionViewModel.ShowDialogAsync(folder, action);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion

        #region Delete Events

        /// <summary>
        /// Deletes a door after a confirmation prompt. The server call happens only when the user
        /// picks OK; any other result leaves the door untouched, with no message.
        /// </summary>
        async void deleteDoor(DoorInfo door)
        {
            try
            {
                // The question resource is formatted with the door's CommonName and DateUpdated as
                // arguments 0 and 1; both are read through BaseInfo.
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteDoorQuestion, ((BaseInfo)door).CommonName, ((BaseInfo)door).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    // The deletion is awaited, so a server error is caught below and shown rather
                    // than lost in a task nobody observes.
                    await GlobalContext.Client.DeleteDoorAsync(door);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a door sensor after the same OK/Cancel confirmation, using the door sensor
        /// question resource.
        /// </summary>
        async void deleteDoorSensor(DoorSensorInfo door)
        {
            try
            {
                // Only an OK result proceeds; the prompt gets the sensor's CommonName and
                // DateUpdated as format arguments.
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteDoorSensorQuestion, ((BaseInfo)door).CommonName, ((BaseInfo)door).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteDoorSensorAsync(door);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an elevator after confirmation. The parameter named door holds the ElevatorInfo
        /// being removed.
        /// </summary>
        async void deleteElevator(ElevatorInfo door)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteElevatorQuestion, ((BaseInfo)door).CommonName, ((BaseInfo)door).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteElevatorAsync(door);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a floor after confirmation.
        /// </summary>
        async void deleteElevatorFloor(FloorInfo floor)
        {
            try
            {
                // Unlike the other delete prompts, only CommonName is passed as a format argument;
                // no update time is supplied.
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteElevatorFloorQuestion, ((BaseInfo)floor).CommonName), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteFloorAsync(floor);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an input after confirmation; a server failure shows the shared error box.
        /// </summary>
        async void deleteInput(InputInfo input)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteInputQuestion, ((BaseInfo)input).CommonName, ((BaseInfo)input).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteInputAsync(input);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an output after confirmation.
        /// </summary>
        async void deleteOutput(OutputInfo output)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteOutputQuestion, ((BaseInfo)output).CommonName, ((BaseInfo)output).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteOutputAsync(output);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a report item after confirmation.
        /// </summary>
        async void deleteReportItem(ReportItemInfo reportitem)
        {
            try
            {
                // The prompt shows the item's Subject rather than a CommonName, read straight from
                // ReportItemInfo without the BaseInfo cast. The delete is the single statement
                // under the if, so it runs only on OK.
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteReportItemQuestion, reportitem.Subject, reportitem.DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                    await GlobalContext.Client.DeleteReportItemAsync(reportitem);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a server after confirmation.
        /// </summary>
        async void deleteServer(ServerInfo server)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteServerQuestion, ((BaseInfo)server).CommonName, ((BaseInfo)server).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServerAsync(server);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a controlled port; its prompt uses the controlled port question resource.
        /// </summary>
        async void deleteServiceControlledPort(ServiceControlledPortInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteControlledPortQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServiceControlledPortAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an MQTT server after confirmation; the parameter is named port but holds the
        /// MqttServerInfo.
        /// </summary>
        async void deleteMqttServer(MqttServerInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteMqttServerQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttServerAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an MQTT client after confirmation; the parameter is named port but holds the
        /// MqttClientInfo.
        /// </summary>
        async void deleteMqttClient(MqttClientInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteMqttClientQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttClientAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a secure listen port after confirmation.
        /// </summary>
        async void deleteServiceSecureListenPort(ServiceSecureListenPortInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSecureListenPortQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServiceSecureListenPortAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a passthrough port after confirmation.
        /// </summary>
        async void deleteServicePassthroughPort(ServicePassthroughPortInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeletePassthroughPortQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServicePassthroughPortAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a virtual port after confirmation.
        /// </summary>
        async void deleteServiceVirtualPort(ServiceVirtualPortInfo port)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteVirtualPortQuestion, ((BaseInfo)port).CommonName, ((BaseInfo)port).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServiceVirtualPortAsync(port);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a relay-driven device; its prompt comes from the relay device question resource.
        /// </summary>
        async void deleteRelayDrivenDevice(RelayDrivenDeviceInfo device)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteRelayDeviceQuestion, ((BaseInfo)device).CommonName, ((BaseInfo)device).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteRelayDrivenDeviceAsync(device);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a TLS connector; its prompt comes from the secure connector question resource.
        /// </summary>
        async void deleteServiceConnectorTLS(ServiceConnectorTLSInfo connector)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSecureConnectorQuestion, ((BaseInfo)connector).CommonName, ((BaseInfo)connector).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteServiceConnectorTLSAsync(connector);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a WebSocket server connector through the client's DeleteWebSocketConnectorAsync.
        /// </summary>
        async void deleteServiceConnectorWebSocketServer(ServiceConnectorWebSocketServerInfo connector)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteWebsocketConnectorQuestion, ((BaseInfo)connector).CommonName, ((BaseInfo)connector).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteWebSocketConnectorAsync(connector);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a connection after confirmation.
        /// </summary>
        async void deleteConnection(ConnectionInfo connection)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteConnectionQuestion, ((BaseInfo)connection).CommonName, ((BaseInfo)connection).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteConnectionAsync(connection);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a storage action after confirmation. Its prompt text comes from the same
        /// resource deleteMqttSubscribeAction uses.
        /// </summary>
        async void deleteMqttStorageAction(MqttStorageActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSubscriberActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttStorageActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a publish action; its prompt comes from the publisher action question resource.
        /// </summary>
        async void deleteMqttPublishAction(MqttPublishActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeletePublisherActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttPublishActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a subscribe action after confirmation.
        /// </summary>
        async void deleteMqttSubscribeAction(MqttSubscribeActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSubscriberActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttSubscribeActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an unsubscribe action after confirmation.
        /// </summary>
        async void deleteMqttUnsubscribeAction(MqttUnsubscribeActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteUnsubscriberActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteMqttUnsubscribeActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a send-report action after confirmation.
        /// </summary>
        async void deleteSendReportAction(SendReportActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSendReportActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteSendReportActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an SMTP email action; its prompt comes from the send SMTP email question
        /// resource.
        /// </summary>
        async void deleteSendSmtpEmailMessageAction(SendSmtpEmailMessageActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSendSmtpEmailActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteSendSmtpEmailMessageActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes an SMS action; its prompt comes from the generic send message question resource.
        /// </summary>
        async void deleteSendTwilioSmsAction(SendTwilioSmsActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteSendMessageActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteSendTwilioSmsActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Deletes a zone arm/disarm action after confirmation, then awaits the client call so that
        /// errors reach the catch.
        /// </summary>
        async void deleteZoneArmDisarmAction(ZoneArmDisarmActionInfo action)
        {
            try
            {
                if (DXMessageBox.Show(string.Format(Keep.Windows.Properties.Resources.DeleteZoneArmDisarmActionQuestion, ((BaseInfo)action).CommonName, ((BaseInfo)action).DateUpdated), Keep.Windows.Properties.Resources.DeleteComfirmTitle, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    await GlobalContext.Client.DeleteZoneArmDisarmActionAsync(action);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion

        #region View Events

        /// <summary>
        /// Broadcasts the server object itself in a ViewObjectMessage on the default messenger. No
        /// view model is built, and there is no try/catch, unlike the async view handlers.
        /// </summary>
        void viewMqttServerConnections(MqttServerInfo server)
        {
            WeakReferenceMessenger.Default.Send(new ViewObjectMessage(server));
        }

        /// <summary>
        /// Broadcasts the report item itself for viewing; building its report is done separately by
        /// viewReportItemReport.
        /// </summary>
        void viewReportItem(ReportItemInfo reportitem)
        {
            WeakReferenceMessenger.Default.Send(new ViewObjectMessage(reportitem));
        }

        /// <summary>
        /// Builds the report view model that matches the item's ReportType and sends it with
        /// this.cronjob in a ViewCronItemObjectVmMessage.
        /// </summary>
        async void viewReportItemReport(ReportItemInfo reportitem)
        {
            try
            {
                // GetReport runs first, so an unsupported type or a failed creation skips the send
                // and shows the error box instead.
                var vm = await GetReport();
                WeakReferenceMessenger.Default.Send(new ViewCronItemObjectVmMessage(vm, this.cronjob));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

            // A local function, so the switch can capture reportitem and return early from each
            // case. Each case label casts a ReportItemTypeEnum member to int to match the integer
            // ReportType.
            async Task<PanelViewModel> GetReport()
            {
                // For example, a ReportType equal to
                // (int)ReportItemTypeEnum.OutputCurrentStateReport builds OutputReportViewModel
                // from Folder, a fresh GenericInfo, the item and the cron job's CommonName. Every
                // case except the access rights report reads this.cronjob there, so it must be
                // set.
                switch (reportitem.ReportType)
                {
                    case (int)ReportItemTypeEnum.AreaAccessReport:
                        return await AreaReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    // The plain access rights report is built from Folder alone; neither the item
                    // nor the cron job is passed in.
                    case (int)ReportItemTypeEnum.AccessRightsReport:
                        return await AccessRightsReportViewModel.Create(Folder);
                    case (int)ReportItemTypeEnum.AccessRightsReportPeople:
                        return await AccessRightsPeopleReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.AccessRightsReportReaders:
                        return await AccessRightsReadersReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    // The area report case first awaits a lookup of the person tied to
                    // GlobalContext.CurrentUser, then hands the whole cronjob and a false flag to
                    // the filter view model.
                    case (int)ReportItemTypeEnum.AreaReport:
                        return await AreaReportFilterViewModel.Create(Folder, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser), reportitem, false, this.cronjob);
                    case (int)ReportItemTypeEnum.OutputCurrentStateReport:
                        return await OutputReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.ReaderCurrentStateReport:
                        return await ReaderReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.AssignedCardsReport:
                        return await AssignedCardsReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.CardholderTardinessReport:
                        return await CardholderTardinessReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.AllPeopleAccessLevelReport:
                        return await AllPeopleAccessLevelViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.VARLicenseReport:
                        return await VARLicenseReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    case (int)ReportItemTypeEnum.ContactTracingReport:
                        return await ContactTracingReportViewModel.Create(Folder, new GenericInfo(), reportitem, this.cronjob.CommonName);
                    // Any ReportType not listed, such as a value with no case here, throws
                    // NotSupportedException, which reaches the catch in the enclosing method.
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Builds an elevator output chart and sends it paired with the cron job.
        /// </summary>
        async void viewElevatorOutput(OutputInfo output)
        {
            try
            {
                // The chart range is read from this.cronjob.Criteria, StartDate to EndDate; the
                // view model is awaited inside the Send argument, so a failed creation sends
                // nothing.
                WeakReferenceMessenger.Default.Send(new ViewStateObjectVmMessage(await ElevatorOutputChartViewModel.Create(Folder ,this.cronjob, output, this.cronjob.Criteria.StartDate, this.cronjob.Criteria.EndDate, true), this.cronjob));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same as viewElevatorOutput but builds HvacOutputChartViewModel over the cron job's
        /// criteria range.
        /// </summary>
        async void viewHvacOutput(OutputInfo output)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewStateObjectVmMessage(await HvacOutputChartViewModel.Create(Folder, this.cronjob, output, this.cronjob.Criteria.StartDate, this.cronjob.Criteria.EndDate, true), this.cronjob));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Shows the live state of an exit transition reader through LiveReaderStateViewModel; its
        /// body matches viewLiveReaderState and viewDoorEntryTransitionReader.
        /// </summary>
        async void viewDoorExitTransitionReader(BaseInfo reader)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveReaderStateViewModel.Create(Folder, reader)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Builds a live reader state view model for any BaseInfo reader and sends it in a
        /// ViewObjectMessage.
        /// </summary>
        async void viewLiveReaderState(BaseInfo reader)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveReaderStateViewModel.Create(Folder, reader)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Shows the live state of an entry transition reader through the same reader view model as
        /// the two handlers above.
        /// </summary>
        async void viewDoorEntryTransitionReader(BaseInfo reader)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveReaderStateViewModel.Create(Folder, reader)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Broadcasts the connection object itself, with no view model and no error handling.
        /// </summary>
        void viewConnection(ConnectionInfo connection)
        {
            WeakReferenceMessenger.Default.Send(new ViewObjectMessage(connection));
        }

        /// <summary>
        /// Marked async but contains no await, so it runs synchronously to its end and sends the
        /// floor object itself.
        /// </summary>
        async void viewElevatorFloor(FloorInfo floor)
        {
            WeakReferenceMessenger.Default.Send(new ViewObjectMessage(floor));
        }

        /// <summary>
        /// Sends a live door state view model built from Folder and the door; creation errors show
        /// the error box and nothing is sent.
        /// </summary>
        async void viewDoor(DoorInfo door)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveDoorStateViewModel.Create(Folder, door)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends a live elevator state view model built from Folder and the elevator.
        /// </summary>
        async void viewElevator(ElevatorInfo elevator)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveElevatorStateViewModel.Create(Folder, elevator)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends a live input state view model built from Folder and the input.
        /// </summary>
        async void viewInput(InputInfo input)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveInputStateViewModel.Create(Folder, input)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends a live door sensor view model built from Folder and the sensor.
        /// </summary>
        async void viewDoorSensor(DoorSensorInfo doorSensor)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveDoorSensorViewModel.Create(Folder, doorSensor)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends a live output state view model built from Folder and the output; unlike
        /// viewElevatorOutput and viewHvacOutput, it uses no cron job date range.
        /// </summary>
        async void viewOutput(OutputInfo output)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new ViewObjectMessage(await LiveOutputStateViewModel.Create(Folder, output)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion
    }
}
