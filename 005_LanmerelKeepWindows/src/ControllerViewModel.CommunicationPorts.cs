/*
 * Rebuilds the per-port "add downstream" menu for the controller being edited and keeps one port
 * view model per communication port in step with the controller's current state. For each entry in
 * CommunicationPortDefinitions, the loop matches on DriverNumber against ActivePorts,
 * AssignedDownstreams and Ports, then creates or updates that port's PortItemViewModel. It then
 * appends one BarItem to AddDownstreamBarItems whose child items each run AddDownstream with that
 * port definition and a downstream info type. The child list depends first on the port kind
 * (internal, then network, then everything else as serial) and then on the runtime type of Item.
 * The enabled and visible flags are worked out once, when each BarItem is built, so they reflect
 * AssignedDownstreams only as of the most recent call.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Runs over every port definition in order and rebuilds the whole menu each time. Ports is
        /// updated in place, while AddDownstreamBarItems is rebuilt from scratch. The availability
        /// flags depend on AssignedDownstreams and the active state depends on ActivePorts, so this
        /// must run again after either of them changes if the menu is to match.
        /// </summary>
        private void InitilizeCommunicationPortDefinitions()
        {
            // Every step below sits inside this try, so a failure for one port stops the loop at
            // that port. The catch at the end then decides whether the error propagates or is
            // reported.
            try
            {
                // The menu is rebuilt from nothing on each call. Without this Clear, every port
                // would appear once more per refresh. Ports is deliberately not cleared, so
                // existing view models and any bindings to them survive a refresh. A view model
                // whose definition has left CommunicationPortDefinitions is never removed here.
                AddDownstreamBarItems.Clear();

                // The downstream command lambdas below capture communicationPortDefinition.
                // Because a C# foreach variable is scoped to each iteration, every command adds to
                // the port it was built for, not to the last port in the list.
                foreach (var communicationPortDefinition in CommunicationPortDefinitions)
                {
                    // SingleOrDefault yields null when no active port has this driver number. It
                    // throws if two or more do, and the catch below handles that. So ActivePorts
                    // may hold at most one entry per DriverNumber. A null result marks the port as
                    // inactive, both in the view model and in the menu label.
                    var portItem = ActivePorts.SingleOrDefault(x => x.DriverNumber == communicationPortDefinition.DriverNumber);
                    // True when any downstream already assigned to the controller sits on this
                    // port's driver number. It only seeds or updates the port view model's
                    // HasDownstreams and does not affect the menu entries below.
                    var hasDownstreams = AssignedDownstreams.Any(x => x.Item.DriverNumber == communicationPortDefinition.DriverNumber);
                    // Finds the view model built for this driver number on an earlier call. As
                    // above, a duplicate DriverNumber in Ports makes SingleOrDefault throw.
                    var portItemViewModel = Ports.SingleOrDefault(x => x.Item.DriverNumber == communicationPortDefinition.DriverNumber);
                    // On the first pass no view model exists, so one is created with the
                    // definition, the active port (possibly null) and the downstream flag. Later
                    // passes reuse it so the UI keeps the same object.
                    if (portItemViewModel == null)
                    {
                        // Ports grows in the same order as CommunicationPortDefinitions on the
                        // first pass. New definitions found on later calls are appended at the
                        // end.
                        Ports.Add(new PortItemViewModel(communicationPortDefinition, portItem, hasDownstreams));
                    }
                    else
                    {
                        // IsRefreshing is raised while the existing view model is changed
                        // programmatically. Any code that checks the flag during these property
                        // changes can then tell a refresh from a user edit. It is reset right
                        // after the four updates.
                        IsRefreshing = true;
                        // The two setters change the stored state, and the two explicit
                        // notifications below refresh properties the UI may bind to. No new values
                        // are assigned to those two properties, so only the change events make
                        // bindings read them again.
                        portItemViewModel.HasDownstreams = hasDownstreams;
                        portItemViewModel.IsActive = portItem != null;
                        portItemViewModel.RaisePropertyChanged("IsActiveEnabled");
                        portItemViewModel.RaisePropertyChanged("IsBaudRateReadOnly");
                        // Cleared only after both notifications have been raised, so the handlers
                        // they trigger also see the refresh flag as set.
                        IsRefreshing = false;
                    }

                    // The menu label is the port's CommonName, plus the localized Active text in
                    // parentheses when the port is active. For example, a definition whose
                    // CommonName is "Port 2" with a matching ActivePorts entry shows "Port 2 ("
                    // followed by the Active resource text and ")". Without a match it shows just
                    // "Port 2".
                    string content = portItem == null ? communicationPortDefinition.CommonName : communicationPortDefinition.CommonName + " (" + Properties.Resources.Active + ")";

                    // Available downstreams
                    if (communicationPortDefinition.IsInternal)
                    {
                        // The internal-port branches pick one on-board module type for each
                        // controller type. If Item matches none of these types, no menu entry is
                        // added for this internal port at all, because this inner chain has no
                        // final else.
                        if (Item is Ep1501Info)
                        {
                            // The whole port entry is disabled as soon as any assigned downstream
                            // uses driver number 0. The test is against the literal 0, not against
                            // this port's DriverNumber. For example, one assigned downstream with
                            // DriverNumber 0 greys out this entry even if it belongs to a
                            // different port. The submenu offers a single on-board module type.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-C1501 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ep1501OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Lp1501Info)
                        {
                            // Same pattern as the branch above, but the command adds
                            // Lp1501OnBoardInfo. The entry is again disabled once any assigned
                            // downstream has driver number 0.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-LP1501 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Lp1501OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Mp1501Info)
                        {
                            // Same pattern, adding Mp1501OnBoardInfo. It is blocked by any
                            // assigned downstream on driver number 0.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "MP1501 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mp1501OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Ep1502Info)
                        {
                            // Same pattern, adding Ep1502OnBoardInfo. The enable test uses driver
                            // number 0, as in the earlier on-board branches.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-C3202 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ep1502OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Lp3202Info)
                        {
                            // Same pattern, adding Lp3202OnBoardInfo. It is disabled by any
                            // assigned downstream on driver number 0.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-LP3202 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Lp3202OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Mp1502Info)
                        {
                            // Same pattern, adding Mp1502OnBoardInfo. It is disabled by any
                            // assigned downstream on driver number 0.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "MP1502 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mp1502OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                        else if (Item is Ep4502Info)
                        {
                            // For the 4502 controller types the blocking driver number is 3
                            // instead of 0. An assigned downstream with DriverNumber 3 disables
                            // this entry, while one with DriverNumber 0 does not.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-C4502 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ep4502OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 3),
                                });
                        }
                        else if (Item is Lp4502Info)
                        {
                            // Same rule as the branch above: the command adds Lp4502OnBoardInfo,
                            // and the entry is blocked only by a downstream on driver number 3.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "FN-LP4502 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Lp4502OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 3),
                                });
                        }
                        else if (Item is Mp4502Info)
                        {
                            // Same rule again, adding Mp4502OnBoardInfo. The entry is blocked only
                            // by driver number 3.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "MP4502 (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mp4502OnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 3),
                                });
                        }
                        else if (Item is Ax_SscInfo)
                        {
                            // Unlike the single-module branches, this one offers two types and
                            // counts instead of testing for presence. The entry stays enabled
                            // while fewer than 32 assigned downstreams use driver number 3. For
                            // example, with 31 the user can still add one, which brings the count
                            // to 32 and disables the entry on the next rebuild.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "AC-1", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ac_1Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                        new BarItem { Content = "AC-1 Plus", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ac_1PInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = AssignedDownstreams.Count(x => x.Item.DriverNumber == 3) < 32,    // Only 1 donstream supported by the controller but could have multiple AC-1s downstream
                                });
                        }
                        else if (Item is Pro42IcInfo)
                        {
                            // This is the internal-port case for Pro42IcInfo. A non-internal,
                            // non-network port on the same controller type falls through to the
                            // separate Pro42IcInfo serial branch further down, which offers a
                            // different module. The entry is disabled by any assigned downstream
                            // on driver number 0.
                            AddDownstreamBarItems.Add(
                                new BarItem
                                {
                                    Content = content,
                                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                    Items = new ObservableCollection<BarItem>(new[]
                                    {
                                        new BarItem { Content = "Dorvevia - PRO42IC (On-Board)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro42IcOnBoardInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    }),
                                    IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                                });
                        }
                    }
                    // Network
                    else if (communicationPortDefinition.IsNetwork)
                    {
                        // Network ports get the same submenu whatever the controller type, apart
                        // from the fourth entry's visibility. Every rule here scans all of
                        // AssignedDownstreams, not only this port's downstreams. RIM1e and RIM2e
                        // are disabled once an FnNl4Info or a KoneInfo exists. FN-NL4 is disabled
                        // once an Mr51EInfo, a Rim2EInfo or a KoneInfo exists. The fourth entry
                        // shows only for Lp4502Info or Ep4502Info with none of the other three
                        // types assigned, and it is enabled while fewer than 2 of its own type
                        // exist. The FN-AH40 entry and the parent entry carry no conditions.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "FN-RIM1e (MR51e)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr51EInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsEnabled = !AssignedDownstreams.Any(x => x.Item is FnNl4Info || x.Item is KoneInfo) },
                                    new BarItem { Content = "FN-RIM2e (MR62e)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Rim2EInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsEnabled = !AssignedDownstreams.Any(x => x.Item is FnNl4Info || x.Item is KoneInfo) },
                                    new BarItem { Content = "FN-NL4", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnNl4Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsEnabled = !AssignedDownstreams.Any(x => x.Item is Mr51EInfo || x.Item is KoneInfo || x.Item is Rim2EInfo) },
                                    new BarItem { Content = "Kone KGC", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(KoneInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsVisible = (Item is Lp4502Info || Item is Ep4502Info) && !AssignedDownstreams.Any(x => x.Item is Mr51EInfo || x.Item is FnNl4Info || x.Item is Rim2EInfo), IsEnabled = AssignedDownstreams.Count(x => x.Item is KoneInfo) < 2 },
                                    new BarItem { Content = "FN-AH40 (Aperio 40 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHub40Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                }),
                            });
                    }
                    // Serial ports
                    else if (Item is M5_ICInfo)
                    {
                        // Serial port on an M5_ICInfo controller: seven module types, with no
                        // enable or visibility conditions on either the port entry or its
                        // children.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "FN-M5-10IN", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM510InInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-16DO", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM516DoInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-16DOR", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM516DorInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-2K", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM5_2KInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-2RP", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM52RpInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-2SRP", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM52SrpInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-M5-8RP", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(FnM58RpInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                })
                            });
                    }
                    else if (Item is Pim400_1501Info)
                    {
                        // A single module type for this controller. The port entry is disabled by
                        // any assigned downstream on driver number 0, the same literal test used
                        // by the internal on-board branches.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "FN-PIM400 (PIM400)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pim400Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) }
                                }),
                                IsEnabled = !AssignedDownstreams.Any(x => x.Item.DriverNumber == 0),
                            });
                    }
                    else if (Item is Pw6k1IcInfo)
                    {
                        // Nine module types, four specific to this controller type followed by
                        // five that also appear in the Pro32IcInfo list and the default list. None
                        // of these entries has an enable or visibility condition.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "Dorvevia - PW5K1R1", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pw5K1R1Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PW6K1IN", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pw6K1InInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PW6K1OUT", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pw6K1OutInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PW6K1R2", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pw6K1R2Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-PIM400 (PIM400)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pim400Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AD300-RSD (Schlage AD300)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ad300_RsdInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-GWE (ENGAGE Gateway)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(NdeGatewayInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:8 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:16 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubGen5Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                })
                            });
                    }
                    else if (Item is Pro32IcInfo)
                    {
                        // Same five shared module types as the branch above, preceded by four
                        // types for this controller. As there, no entry is conditional.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "Dorvevia - PRO32R1", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro32R1Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PRO32IN", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro32InInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PRO32OUT", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro32OutInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "Dorvevia - PRO32R2", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro32R2Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-PIM400 (PIM400)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pim400Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AD300-RSD (Schlage AD300)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ad300_RsdInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-GWE (ENGAGE Gateway)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(NdeGatewayInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:8 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:16 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubGen5Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                })
                            });
                    }
                    else if (Item is Pro42IcInfo)
                    {
                        // Serial-port case for Pro42IcInfo. It is reached only when the port is
                        // neither internal nor network, because the internal case for this
                        // controller type is handled earlier. It offers one module type with no
                        // conditions.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "Dorvevia - PRO42R2", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pro42R2Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                })
                            });
                    }
                    else if (Item is MS_ICSInfo) // MS_ICS and Ep1502 use the same driver but not all models are supported in Ep1502
                    {
                        // New BarItem below has same items as MS_ICS downstreams
                        var calientaDownstreams = new ObservableCollection<BarItem>(new BarItem[]
                        {
                            new BarItem { Content = "FN-MS-ACS", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(MS_ACSInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsVisible = communicationPortDefinition.DriverNumber == 0 },
                            new BarItem { Content = "FN-MS-I8S", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(MS_I8SInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-MS-R8S", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(MS_R8SInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-RIM1 (MR50)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr50Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"))},
                            new BarItem { Content = "FN-RIM2 (MR52)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr52Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-16IN (MR16in)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr16InInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"))},
                            new BarItem { Content = "FN-16OUT (MR16out)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr16OutInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"))},
                            new BarItem { Content = "FN-PIM400 (PIM400)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pim400Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsVisible = !(Item is Ep1502Info) },
                            new BarItem { Content = "FN-AD300-RSD (Schlage AD300)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ad300_RsdInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-GWE (ENGAGE Gateway)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(NdeGatewayInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), IsVisible = !(Item is Ep1502Info) },
                            new BarItem { Content = "FN-AH30R12 (Aperio 1:8 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-AH30R12 (Aperio 1:16 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubGen5Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                            new BarItem { Content = "FN-VRINX Panel", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(VrinxInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                        });

                        // The thirteen-entry list built above becomes the port's submenu. Its two
                        // conditional entries hide FN-MS-ACS on any port whose DriverNumber is not
                        // 0. They also hide PIM400 and GWE when Item, already known to be an
                        // MS_ICSInfo here, is also an Ep1502Info.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = calientaDownstreams
                            });
                    }
                    else
                    {
                        // Default serial submenu for any controller type not matched above. It has
                        // ten unconditional entries, the same as the MS_ICSInfo list without
                        // FN-MS-ACS, FN-MS-I8S and FN-MS-R8S. Any new controller type that needs a
                        // different set must get its own branch before this else.
                        AddDownstreamBarItems.Add(
                            new BarItem
                            {
                                Content = content,
                                Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/port.png")),
                                Items = new ObservableCollection<BarItem>(new[]
                                {
                                    new BarItem { Content = "FN-RIM1 (MR50)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr50Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"))} ,
                                    new BarItem { Content = "FN-RIM2 (MR52)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr52Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-16IN (MR16in)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr16InInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-16OUT (MR16out)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Mr16OutInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-PIM400 (PIM400)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Pim400Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AD300-RSD (Schlage AD300)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(Ad300_RsdInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-GWE (ENGAGE Gateway)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(NdeGatewayInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:8 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-AH30R12 (Aperio 1:16 Hub)", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(AperioHubGen5Info))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                    new BarItem { Content = "FN-VRINX Panel", Command = new DelegateCommand(() => AddDownstream(communicationPortDefinition, typeof(VrinxInfo))), Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")) },
                                })
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // Before the view model reports IsInitialized, any failure propagates to the
                // caller, so a broken initial load is not silently swallowed. After that, the
                // error is only reported and the method returns with AddDownstreamBarItems holding
                // just the ports processed before the failure.
                if (!IsInitialized)
                { throw ex; }

                // Passes the exception to the shared handler, tagged with this class name and
                // method name via nameof, so renaming either updates the tags automatically.
                GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(InitilizeCommunicationPortDefinitions));
            }
        }
    }
}
