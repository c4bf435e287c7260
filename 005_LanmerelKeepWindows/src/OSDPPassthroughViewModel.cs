/*
 * Runs OSDP passthrough commands against one reader. ShowDialog loads the reader's controller and
 * downstream record, then opens the command window, in some cases only after a confirmation
 * prompt. Choosing a manufacturer fills Commands from BuildDefaultCommands, and choosing the
 * custom entry lets the user edit rows in CustomCommands. Execute loads the chosen sequence into
 * the ActiveCommand queue and publishes one command per call. The messenger handler registered by
 * OSDPPassthroughViewModelRegister calls Execute again each time the reader's return event
 * arrives. A 30-second timer, restarted for each command, and the progress dialog's Closing event
 * can both end the run through Close, which tears down the timer, subscription, progress dialog
 * and window.
 */
using Lanmerel.Keep.Dorvevia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class OSDPPassthroughViewModel : BindableBase
    {
        // vars
        private const int COMMAND_TIMEOUT = 30000;
        /// <summary>
        /// Window created by ShowDialog; Close closes it and then sets this to null.
        /// </summary>
        private OSDPPassthroughView PassthroughView { get; set; }
        /// <summary>
        /// Progress dialog opened by the first Execute of a run; each acknowledged step adds 100 /
        /// Total to its percentage.
        /// </summary>
        private DownloadProgressViewModel ProgressBar { get; set; }


        // data
        int Total { get; set; }
        /// <summary>
        /// Created for each run with COMMAND_TIMEOUT milliseconds and restarted on every return
        /// event, so the limit applies to each command rather than to the whole sequence.
        /// </summary>
        System.Timers.Timer Timeout { get; set; }
        public bool ManufacturerSelected { get; set; }
        public bool CustomCommandSelected { get; set; }
        /// <summary>
        /// Set true once a command is selected and false after every publish in Execute.
        /// </summary>
        public bool CanExecute { get; set; }
        /// <summary>
        /// Set when the progress dialog is already closing itself, so Close does not close it a
        /// second time.
        /// </summary>
        public bool IsClosing { get; set; }
        /// <summary>
        /// True only with two or more custom rows, so honoring it before RemoveCustom always leaves
        /// at least one row.
        /// </summary>
        public bool CanRemove => CustomCommands.Count > 1;

        /// <summary>
        /// True when the downstream record is one of nine on-board types; ShowDialog opens the
        /// window for these without checking the version.
        /// </summary>
        public bool IsOnBoard(DorveviaDownstreamInfo i) =>
            i is Ep1501OnBoardInfo || i is Ep1502OnBoardInfo || i is Ep4502OnBoardInfo || i is Lp1501OnBoardInfo || i is Lp3202OnBoardInfo || i is Lp4502OnBoardInfo || i is Mp1501OnBoardInfo || i is Mp1502OnBoardInfo || i is Mp4502OnBoardInfo;

        // vars
        public ObservableCollection<PassthroughCommand> Commands { get; set; }
        /// <summary>
        /// Doubles as the run state: null means idle, a non-empty queue means commands remain, and
        /// an empty queue means the last command has been published and only the completion event
        /// is awaited.
        /// </summary>
        public Queue<OsdpPassthroughCommand> ActiveCommand { get; set; }
        /// <summary>
        /// Editable rows for the custom entry; Execute copies them into SelectedCommand.Commands
        /// when a custom run starts.
        /// </summary>
        public ObservableCollection<OsdpPassthroughCommand> CustomCommands { get; set; }
        public OsdpReaderInfo Reader { get; set; }
        public ControllerInfo Controller { get; set; }
        public FolderInfo Folder { get; set; }
        public string SelectedManufactureItem { get; set; }
        public PassthroughCommand SelectedCommand { get; set; }
        /// <summary>
        /// Message type given to each new custom row by CommandSelectionChanged, TypeChanged and
        /// AddCustom.
        /// </summary>
        public OsdpMessageType SelectedCommandType { get; set; }
        public string CustomCommand { get; set; }

        /// <summary>
        /// Subscribes to EventMessageReceived to advance or finish a run. ShowDialog calls this
        /// once, and Execute unregisters and calls it again, so the earlier handler is not left
        /// alongside the new one.
        /// </summary>
        public void OSDPPassthroughViewModelRegister()
        {
            Messenger.Default.Register<EventMessageReceived>(this, true, async x =>
            {
                // Completion branch: the run ends only for an OsdpCommandExecuted event that is
                // linked to this reader, arrives after the last Dequeue has emptied the queue, and
                // whose decoded BSON data has CommandName equal to "OSDP Passthrough Sent". A
                // missing CommandName key compares as null and does not match.
                if (GlobalContext.OsdpCommandExecuted != null &&
                    GlobalContext.OsdpCommandExecuted.Key == x.Data.EventTypeKey
                    && x.Data.ObjectLinks.Any(y => y.LinkedObjectKey == Reader.Key))
                    if (ActiveCommand?.Count == 0)
                        if ((ObjectPersistence
                                .BsonBase64To<IDictionary<string, object>>(x.Data.EventDataBsonBase64)
                                .ContainsKey("CommandName")
                                ? (string)ObjectPersistence
                                    .BsonBase64To<IDictionary<string, object>>(x.Data.EventDataBsonBase64)[
                                        "CommandName"]
                                : null) == "OSDP Passthrough Sent")
                        {
                            // Unregisters first so later events for this reader cannot reach a run
                            // that is shutting down.
                            Messenger.Default.Unregister<EventMessageReceived>(this);
                            // 100 / Total is integer division: with Total 3, two return events and
                            // this completion each add 33, ending at 99.
                            ProgressBar.DownloadPercent += 100 / Total;
                            // Runs on the UI dispatcher and waits for it; ActiveCommand is cleared
                            // before Close so Close does not ask whether to stop an active send.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                            { ActiveCommand = null; ProgressBar.DownloadProgressView.IsClosing = true; Close(); })).Wait();
                        }
                // Step branch: a return event for this reader while commands remain restarts the
                // countdown, adds a progress step and publishes the next command.
                if (GlobalContext.OsdpCommandReturnEvent != null &&
                    GlobalContext.OsdpCommandReturnEvent.Key == x.Data.EventTypeKey
                    && x.Data.ObjectLinks.Any(y => y.LinkedObjectKey == Reader.Key))
                    if (ActiveCommand?.Count > 0)
                    {
                        // Stop followed by Start resets the countdown, so each command gets a full
                        // COMMAND_TIMEOUT window.
                        Timeout.Stop();
                        Timeout.Enabled = true;
                        Timeout.Start();
                        ProgressBar.DownloadPercent += 100 / Total;
                        await Execute();
                    }
            });
        }
        /// <summary>
        /// No SynchronizingObject is set, so System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, and the UI work is therefore marshalled to the dispatcher.
        /// </summary>
        private void Timeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped at once because the timer auto-resets by default and would otherwise fire
            // again while the dispatcher work is pending.
            Timeout.Stop();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                // Clearing the queue before Close means Close skips its confirmation prompt and
                // only tears down, after which the timeout message is shown.
                ActiveCommand = null;
                ProgressBar.DownloadProgressView.IsClosing = true;
                Close();
                DXMessageBox.Show(Properties.Resources.Osdp_Command_Has_Timed_Out_Full, Properties.Resources.Osdp_Command_Timed_Out, MessageBoxButton.OK, MessageBoxImage.Hand);
            })).Wait();
        }

        /// <summary>
        /// Returns the preset sequences for a manufacturer name, compared against localized
        /// resource strings. HID gets six presets plus a custom entry, Allegion gets only the
        /// custom entry, and any other name gets an empty collection. Each HID preset sends three
        /// OsdpMfg messages numbered 1 to 3, whose first and third payloads are the same in every
        /// preset; only the second differs. Equals is called on the argument, so a null
        /// manufacturer throws NullReferenceException.
        /// </summary>
        public static ObservableCollection<PassthroughCommand> BuildDefaultCommands(string manufacturer)
        {
            if (manufacturer.Equals(Properties.Resources.HID))
            {
                return new ObservableCollection<PassthroughCommand> { new PassthroughCommand { Name = Properties.Resources.Install_Mode, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A07A94783076020103301102042E5033E1020202F404010702020101042C302A040403010705020100020100040403010704040C1597BC5B89098C5EFB4407480408187ABCF9D1245C310430AE955B1F8CD25F3D02572CB8D4258D754E4A061CD73FB28F05917838B48E58E42D55A0E4136538F6D65FBDC9583EA972" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},
                new PassthroughCommand { Name = Properties.Resources.Upgrade_to_V2_no_force, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A07A94783076020103301102045362843E020202F404010702020101042C302A040403010705020100020100040403010704040C025A626E52A84C9F7BD45CEE040891E561CDAB2E2A88043020CA702760A8D994E11A6613B854A755845278B1D120D0192223EC70000CAA238FDE265135EA051D06D74747CC736341" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},
                new PassthroughCommand { Name = Properties.Resources.Upgrade_to_V2_force, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A07A94783076020103301102041C2A2126020202F404010702020101042C302A040403010705020100020100040403010704040CBCCC5A5B04CD4EDAF004A4D904085A8E2263F812CC84043012492E5928D7EA9D6E2B1CAE8A987D5E50F2EBAF0DB5D0F65C16EC813BE62BEC4299FA72EB867A9309919C3DCC13DAED" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},

                new PassthroughCommand { Name = Properties.Resources.Set_to_iCLASS_SE_Only, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A081AC9481A93081A6020103301102040D0D17A9020202F404010702020101042C302A040403010705020100020100040403010704040CC5FEE83469B4E903532C1B180408CA6454C7B4D829F70460DAFC65720B4B366688DEC3E8F60C19A3829E81FDAFF7576508D4C04A4A7F8A73E5407C42A97833148984A25A7F40A1A6F9D48E7607EDB16902F5DE1C443535166B794A244299B6A95763CBE4BBB06A157C5E534D899D27611DEBB0EDDC8B0E6A" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},
                new PassthroughCommand { Name = Properties.Resources.Set_to_SEOS_only, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0819C948199308196020103301102042B4A5ECD020202F404010702020101042C302A040403010705020100020100040403010704040CCE2797E8698E2316684B740B0408D68C17213649192C0450F288ABFB91FBA5EC94571A39707E32A2B633D9D8B7C9FF45BA1797285C14CEE846ECBAD6E6AB16E0C0B60782311DFF7570EAE8E07B9BB8A42E8004978949C3F323F71E08665771F340B914032FACE189" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},
                new PassthroughCommand { Name = Properties.Resources.Set_to_SEOS_iCLASS_iCLASS_SE_and_Prox, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand { SequenceNumber = 1, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A0028300" },
                    new OsdpPassthroughCommand { SequenceNumber = 2, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440A44000000A081DD9481DA3081D70201033011020426DDC3CA020202F404010702020101042C302A040403010705020100020100040403010704040C65FC1EC5FD3F60459A80F52A0408B7CC40EC614A6410048190F1CA029256DA613B28C8FC32017A59752A8EE18DE98AEAB57709B967EDC99E993ACABC04BE7151D52CCFA46A24EFCB5D28DF259E13C7EDDE28F17350B435F039B8AE31D778A0BEA07911B1CC23DCA51F76C318A5D6578BCAAB1E56CF9E5A8B7991F2B51D64EE16B8F5165976AEEAC00EF843A34A225C60DFC5D98572C49E9F18FFC281B1CFD40380C11DDDC3A50806F2" },
                    new OsdpPassthroughCommand { SequenceNumber = 3, MessageType = OsdpMessageType.OsdpMfg, Data = "00068E440144000000A5028200" }
                }},
                new PassthroughCommand { Name = Properties.Resources.Custom_Command, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand{ SequenceNumber = 1, Data = "", MessageType = OsdpMessageType.OsdpMfg},
                }} };
            }
            // Allegion has no presets; its list holds only the single-row custom entry, which
            // CommandSelectionChanged resets when chosen.
            if (manufacturer.Equals(Properties.Resources.Allegion))
            {
                return new ObservableCollection<PassthroughCommand> {  new PassthroughCommand { Name = Properties.Resources.Custom_Command, Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand{ SequenceNumber = 1, Data = "", MessageType = OsdpMessageType.OsdpMfg},
                }} };
            }

            return new ObservableCollection<PassthroughCommand>();
        }


        /// <summary>
        /// Builds the view model, loads the reader's controller and linked downstream record, and
        /// opens the modal window. Because ShowDialog blocks until the window closes, the returned
        /// view model reflects the finished session, or an unopened one if the user declined the
        /// prompt.
        /// </summary>
        public static async Task<OSDPPassthroughViewModel> ShowDialog(OsdpReaderInfo reader, FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new OSDPPassthroughViewModel());
            viewModel.Controller = await GlobalContext.Client.GetByHrefAsync<ControllerInfo>(reader.ControllerHref);
            viewModel.Reader = reader;
            // The downstream is the object linked with relation "Downstream". If the lookup
            // returns nothing, a record with Version "0" is used, which is neither on-board nor
            // version 3, so the unsupported-downstream prompt appears.
            var downstream = (DorveviaDownstreamInfo)(await GlobalContext.Client.GetByIdsAsync(reader.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream").LinkedObjectKey)).FirstOrDefault() ?? new DorveviaDownstreamInfo { Version = "0" };
            viewModel.Folder = folder;
            // Registers the event handler before the window opens; Execute later replaces this
            // registration.
            viewModel.OSDPPassthroughViewModelRegister();
            viewModel.Commands = new ObservableCollection<PassthroughCommand>();
            viewModel.CustomCommands = new ObservableCollection<OsdpPassthroughCommand>();
            viewModel.CustomCommand = "";
            viewModel.Reader = reader;
            viewModel.Folder = folder;

            viewModel.PassthroughView = new OSDPPassthroughView()
            {
                Owner = GlobalContext.MainView,
                Title = Properties.Resources.Passthrough_Commands_For + " " + reader.CommonName
            };

            viewModel.PassthroughView.DataContext = viewModel;

            // On-board downstreams and versions starting with "3" (for example "3.1") open
            // directly. Anything else, including a null Version, opens only if the user answers
            // Yes to the warning.
            if (viewModel.IsOnBoard(downstream))
                viewModel.PassthroughView.ShowDialog();
            else if (downstream.Version?.StartsWith("3") ?? false)
                viewModel.PassthroughView.ShowDialog();
            else
                if (DXMessageBox.Show(Properties.Resources.Unsuported_Osdp_Downstream_Full, Properties.Resources.Unsuported_Osdp_Downstream, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                viewModel.PassthroughView.ShowDialog();

            return viewModel;
        }

        /// <summary>
        /// Handles a manufacturer choice: rebuilds Commands, selects the first entry and runs
        /// CommandSelectionChanged, which sets CanExecute back to true. Commands[0] requires at
        /// least one entry, which only the HID and Allegion names produce.
        /// </summary>
        public void SelectionChanged()
        {
            ManufacturerSelected = true;
            CanExecute = false;
            Commands = BuildDefaultCommands(SelectedManufactureItem);
            RaisePropertyChanged(() => ManufacturerSelected);
            RaisePropertyChanged(() => Commands);
            SelectedCommand = Commands[0];
            RaisePropertyChanged(() => SelectedCommand);
            CommandSelectionChanged();
        }

        public void CommandSelectionChanged()
        {
            // Compares against the localized Custom_Command name, which is how
            // BuildDefaultCommands names its custom entry.
            CustomCommandSelected = SelectedCommand.Name.Equals(Properties.Resources.Custom_Command) ? true : false;
            if (CustomCommandSelected)
            {
                // Choosing the custom entry always resets it to one empty row of the current
                // SelectedCommandType, discarding earlier rows.
                SelectedCommand.Commands = new List<OsdpPassthroughCommand>
                {
                    new OsdpPassthroughCommand{ SequenceNumber = 1, Data = "", MessageType = SelectedCommandType}
                };
                // CustomCommands gets a new collection, so the change is announced through
                // RaisePropertyChanged; CanRemove becomes false because there is one row.
                CustomCommands = new ObservableCollection<OsdpPassthroughCommand>(SelectedCommand.Commands);
                RaisePropertyChanged(() => CustomCommands);
                RaisePropertyChanged(() => CanRemove);
            }
            else
                CustomCommands.Clear();
            CanExecute = true;
            RaisePropertyChanged(() => CustomCommandSelected);
            RaisePropertyChanged(() => CanExecute);
        }

        /// <summary>
        /// Changing the message type replaces all custom rows with one empty row of the new type,
        /// so rows typed before the change are lost.
        /// </summary>
        public void TypeChanged()
        {
            CustomCommands = new ObservableCollection<OsdpPassthroughCommand> { new OsdpPassthroughCommand { SequenceNumber = 1, Data = "", MessageType = SelectedCommandType } };
            RaisePropertyChanged(() => CustomCommands);
            RaisePropertyChanged(() => CanRemove);
        }

        public void AddCustom()
        {
            // The new row takes the next sequence number: with two rows present it gets 3.
            OsdpPassthroughCommand rule = new OsdpPassthroughCommand
            {
                SequenceNumber = CustomCommands.Count + 1,
                Data = "",
                MessageType = SelectedCommandType,
            };
            CustomCommands.Add(rule);
            RaisePropertyChanged(() => CanRemove);
        }

        public void RemoveCustom()
        {
            // Removes only the last row, so the remaining rows keep sequence numbers 1 to n.
            CustomCommands.RemoveAt(CustomCommands.Count - 1);
            RaisePropertyChanged(() => CanRemove);
        }

        /// <summary>
        /// Publishes one command per call. The first call of a run (ActiveCommand null) builds the
        /// queue, opens the progress dialog and starts the timer; later calls come from the
        /// messenger handler and only dequeue and publish the next command.
        /// </summary>
        public async Task Execute()
        {
            // Edited rows are copied into SelectedCommand only when a custom run starts; an empty
            // list shows a message and returns before any run state is created.
            if (SelectedCommand.Name.Equals(Properties.Resources.Custom_Command) && ActiveCommand == null)
            {
                SelectedCommand.Commands = CustomCommands.ToList();
                if (!SelectedCommand.Commands.Any())
                {
                    DXMessageBox.Show(Properties.Resources.No_custom_Command_Found_Full, Properties.Resources.No_custom_Command_Found, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            if (ActiveCommand == null)
            {
                ActiveCommand = new Queue<OsdpPassthroughCommand>();
                foreach (var command in SelectedCommand.Commands)
                    ActiveCommand.Enqueue(command);
                // Unregistering before registering keeps the handler added in ShowDialog from
                // remaining alongside the new one.
                Messenger.Default.Unregister<EventMessageReceived>(this);
                OSDPPassthroughViewModelRegister();
                ProgressBar = DownloadProgressViewModel.ShowDialog();
                ProgressBar.DownloadProgressView.IsProgress = true;
                // Closing and SuspendTimeout on the progress dialog feed back into this run: the
                // first may end it through Close, and the second stops the timer.
                ProgressBar.DownloadProgressView.Closing += DownloadProgressView_Closing;
                ProgressBar.DownloadProgressView.SuspendTimeout += DownloadProgressView_SuspendTimeout;
                ProgressBar.DownloadProgressView.Title = Properties.Resources.OSDP_Command_in_Progress;
                // Total is taken before the first Dequeue, so it equals the full sequence length
                // used for the 100 / Total progress steps.
                Total = ActiveCommand.Count;
                Timeout = new System.Timers.Timer(COMMAND_TIMEOUT);
                Timeout.Elapsed += Timeout_Elapsed;
                Timeout.Start();
            }

            // The dequeued command is published as a DorveviaCommands event in Folder with
            // Controller and Reader links; the handler later matches incoming events against
            // Reader.Key.
            await GlobalContext.Client.PublishEventAsync(
                Folder,
                "DorveviaCommands",
                new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-sendOsdpPassthrough" },
                DateTime.UtcNow,
                ActiveCommand.Dequeue(),
                Controller.AsObjectLink("Controller"),
                Reader.AsObjectLink("Reader")
            );
            // Disables execution after every publish; only a new command selection sets it true
            // again.
            CanExecute = false;
            RaisePropertyChanged(() => CanExecute);
        }

        /// <summary>
        /// Pauses the per-command timer. It starts again on the next return event, on a cancelled
        /// progress-dialog close, or on a No answer in Close.
        /// </summary>
        private void DownloadProgressView_SuspendTimeout(object sender, EventArgs e)
        {
            Timeout.Stop();
        }

        /// <summary>
        /// If the progress dialog really closes, IsClosing keeps Close from closing it again and
        /// the cleared queue skips the confirmation. A cancelled close resumes the timer instead.
        /// </summary>
        private void DownloadProgressView_Closing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                IsClosing = true;
                ActiveCommand = null;
                Close();
            }
            else
                Timeout.Start();
               
        }

        /// <summary>
        /// Ends the session. While a run is active and the window is active, the user is asked
        /// first; answering No restores the progress dialog, restarts the timer and leaves the run
        /// going.
        /// </summary>
        public void Close()
        {
            if (PassthroughView.IsActive && ActiveCommand != null)
            {
                Timeout.Stop();
                ProgressBar.DownloadProgressView.Visibility = Visibility.Hidden;
                if (DXMessageBox.Show(Properties.Resources.Sending_the_Osdp_commands, Properties.Resources.Preperaing_to_Close, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    ProgressBar.DownloadProgressView.Visibility = Visibility.Visible;
                    Timeout.Start();
                    return;
                }
                ProgressBar.DownloadProgressView.Visibility = Visibility.Visible;
                ProgressBar.DownloadProgressView.IsClosing = true;
            }
            // Timeout exists only after a run has started, hence the null check; the handler is
            // detached before the timer is disposed.
            if (Timeout != null)
            {
                Timeout.Elapsed -= Timeout_Elapsed;
                Timeout.Dispose();
            }
            Messenger.Default.Unregister<EventMessageReceived>(this);
            // Skips closing the progress dialog when its own Closing event started this teardown.
            if (ProgressBar != null)
                if (!IsClosing)
                    ProgressBar.DownloadProgressView.Close();
            if (PassthroughView != null)
            {
                PassthroughView.Close();
                PassthroughView = null;
            }
        }
    }
}
