/*
 * Collects per-floor access flags for one controller in a non-modal window and publishes them as a
 * 128-entry mask. AddFloors takes floor text from a separate dialog and has ParseRequest turn it
 * into floor numbers in AddedFloors. If those floors do not overlap floors already in
 * TotalFloorsAdded, they become a new KoneFlagItem row. Save rebuilds the mask from every recorded
 * floor, takes each floor's flags from the row that lists it, publishes the mask as a command
 * event linked to Controller, and closes the window.
 */
using Lanmerel.Keep.Dorvevia.Models;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class KoneControllerFlagsViewModel : ViewModelBase
    {
        public virtual ObservableCollection<KoneFlagItem> Items { get; set; } = new ObservableCollection<KoneFlagItem>();
        public KoneControllerFlagsView KoneControllerFlagsView { get; set; }
        public DorveviaControllerInfo Controller { get; set; }
        public virtual KoneGlobalMaskConfiguration Mask { get; set; }
        public List<int> TotalFloorsAdded { get; set; }= new List<int>();
        public virtual List<int> AddedFloors { get; set; } = new List<int>();

        /// <summary>
        /// The window is opened with Show, so this returns at once rather than waiting for the
        /// user. Controller is assigned only after the window is shown. The blank Mask set here is
        /// replaced by Save.
        /// </summary>
        public static KoneControllerFlagsViewModel ShowDialog(DorveviaControllerInfo controller)
        {
            var viewModel = ViewModelSource.Create(() => new KoneControllerFlagsViewModel());

            viewModel.KoneControllerFlagsView = new KoneControllerFlagsView() { Owner = Application.Current.MainWindow };
            viewModel.KoneControllerFlagsView.DataContext = viewModel;
            viewModel.KoneControllerFlagsView.Title = Properties.Resources.Kone_Global_Mask_Configuration;
            viewModel.KoneControllerFlagsView.Show();
            viewModel.Mask = new KoneGlobalMaskConfiguration() { FloorsFlags = new KoneFlags[128] };

            viewModel.Controller = controller;
            return viewModel;
        }

        public virtual void AddFloors()
        {
            var floorsVM = AddFlagViewModel.ShowDialog();
            // Nothing changes unless the dialog ended with Ok and returned non-empty floor text.
            if (floorsVM.ButtonResult != DialogButtons.Ok)
                return;

            if (string.IsNullOrEmpty(floorsVM.Floors) )
                return;

            ParseRequest(floorsVM.Floors);

            // Entries that add more than 128 floors in total, produce no valid floor, or reuse a
            // floor from an earlier row are rejected. For example, if floors 1-100 are already
            // taken, "101-130" parses to nothing because 130 is above 128, so AddedFloors is empty
            // and the error is shown.
            if (TotalFloorsAdded.Count + AddedFloors.Count > 128 || AddedFloors.Count == 0 || TotalFloorsAdded.Any(x => AddedFloors.Any(y=>y == x)))
            {
                DXMessageBox.Show(Properties.Resources.Invalid_selection_floors_can_only_be_configured_once, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        return;
            }

            foreach (var floor in AddedFloors)
            {
                TotalFloorsAdded.Add(floor);
            }

            // Id keeps the raw text the user typed. Floors shares the AddedFloors list, which
            // ParseRequest replaces on every call, so earlier rows keep their own lists.
            Items.Add(new KoneFlagItem
            {
                Id = floorsVM.Floors,
                Floors = AddedFloors
            });
            // CanSave reads TotalFloorsAdded, which does not notify on its own, so the binding is
            // refreshed here.
            RaisePropertyChanged(() => CanSave);
        }
        /// <summary>
        /// AddedFloors is replaced, not appended to. The regex finds "a-b" ranges or lone numbers,
        /// and any other characters act only as separators. For example, "1-3, 7, 0, 200" gives 1,
        /// 2, 3, 7, because 0 and 200 fall outside 1..128. A digit run too large for an int makes
        /// int.Parse throw.
        /// </summary>
        public void ParseRequest(string str)
        {
            AddedFloors = new List<int>();
            var rg = new Regex(@"((?<first>\d+)-(?<second>\d+))|(?<single>\d+)");
            foreach (Match match in rg.Matches(str))
            {
                var firstValue = match.Groups["first"].Value;
                var secondValue = match.Groups["second"].Value;
                var singleValue = match.Groups["single"].Value;

                if (!string.IsNullOrEmpty(firstValue) && !string.IsNullOrEmpty(secondValue))
                {
                    var first = int.Parse(firstValue);
                    var second = int.Parse(secondValue);

                    // A range counts only when 1 ≤ first ≤ second ≤ 128. A reversed range such as
                    // "5-2", or a range that is partly out of bounds, is dropped whole rather than
                    // clipped.
                    if (first > 0 && first <= second && second <= 128)
                    {
                        for (int i = first; i <= second; i++)
                        {
                            AddedFloors.Add(i);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(singleValue))
                {

                    var second = int.Parse(singleValue);
                    if (second > 0 && second <= 128)
                    {
                        AddedFloors.Add(int.Parse(singleValue));
                    }
                }
            }
        }
        public bool CanSave
        {
            get
            {
                return TotalFloorsAdded.Any();
            }
        }
        /// <summary>
        /// The mask is rebuilt from scratch, so floors removed from the earlier state do not
        /// linger. Floors that no row lists stay 0, with no flags set.
        /// </summary>
        public async Task Save()
        {
            Mask = new KoneGlobalMaskConfiguration() { FloorsFlags = new KoneFlags[128] };
            foreach (var floorIndex in TotalFloorsAdded)
            {
                // Floor numbers start at 1 and the array index at 0, so floor 1 goes to slot 0 and
                // floor 128 to slot 127. SingleOrDefault finds exactly one row because AddFloors
                // refuses overlapping floors.
                Mask.FloorsFlags[floorIndex - 1] = Items.SingleOrDefault(x => x.Floors.Contains(floorIndex)).MaskValue;
            }

            // The mask is sent to the current instance as a setKoneMask command with a UTC
            // timestamp and a link to the controller. The window closes only after publishing
            // finishes, so a failed publish leaves it open.
            await GlobalContext.Client.PublishEventAsync(await GlobalContext.Client.GetCurrentInstanceAsync(), "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-setKoneMask" }, DateTime.UtcNow, Mask, new ObjectLinkItem[] { Controller.AsObjectLink("Controller") });
            this.KoneControllerFlagsView.Close();
        }
        public void Cancel()
        {
            KoneControllerFlagsView.Close();
        }
    }
    /// <summary>
    /// One row of the grid: the floors typed in one entry plus the checkbox flags that apply to all
    /// of them.
    /// </summary>
    public class KoneFlagItem
    {
        /// <summary>
        /// Each checked box adds its KoneFlags bit to the result. For example, DopSFA and CopADF
        /// together give DopSourceFrontAllowed | CopAllowedDestinationFront. With no box checked
        /// the value is 0.
        /// </summary>
        public KoneFlags MaskValue
        {
            get
            {
                return (DopSFA ? KoneFlags.DopSourceFrontAllowed : 0) |
                (DopSRA ? KoneFlags.DopSourceRearAllowed : 0) |
                (DopADF ? KoneFlags.DopAllowedDestinationFront : 0) |
                (DopADR ? KoneFlags.DopAllowedDestinationRear : 0) |
                (CopADF ? KoneFlags.CopAllowedDestinationFront : 0) |
                (CopADR ? KoneFlags.CopAllowedDestinationRear : 0) |
                (DopADFDS ? KoneFlags.DopAllowedDestinationFrontInDisconnectedState : 0) |
                (DopADRDS ? KoneFlags.DopAllowedDestinationRearInDisconnectedState : 0) |
                (DopSFADS ? KoneFlags.DopSourceFrontAllowedInDisconnectedState : 0) |
                (DopSRADS ? KoneFlags.DopSourceRearAllowedInDisconnectedState : 0) |
                (CopADFDS ? KoneFlags.CopAllowedDestinationFrontInDisconnectedState : 0) |
                (CopADRDS ? KoneFlags.CopAllowedDestinationRearInDisconnectedState : 0);
            }
        }


        public bool DopSFA { get; set; }
        public bool DopSRA { get; set; }
        public bool DopADF { get; set; }
        public bool DopADR { get; set; }
        public bool CopADF { get; set; }
        public bool CopADR { get; set; }
        public bool DopSFADS { get; set; }
        public bool DopSRADS { get; set; }
        public bool DopADFDS { get; set; }
        public bool DopADRDS { get; set; }
        public bool CopADFDS { get; set; }
        public bool CopADRDS { get; set; }
        public string Id { get; set; }
        public List<int> Floors { get; set; }
    }
}
