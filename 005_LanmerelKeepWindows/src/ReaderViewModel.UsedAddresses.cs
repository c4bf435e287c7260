/*
 * Works out which reader addresses on the current downstream device are still free for the reader
 * being edited. The peripherals on that device are fetched, and the SioIndex values of other
 * readers become UsedAddresses, with related readers left out depending on OSDP and master links.
 * Series 3 Mr52 devices get extra reserved addresses. The remaining indexes below MaxReaders
 * become AvailableAddresses, a default SioIndex may be picked for a new reader, and the dependent
 * properties are then refreshed.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        public async Task LoadUsedAddresses()
        {
            try
            {
                // && binds tighter than ||, so this matches three cases: an OSDP item with no
                // master, an OSDP master with an OSDP item, or an OSDP master with an
                // alternative-reader item.
                if (this.Item is OsdpReaderInfo && this.MasterReader == null ||
                    this.MasterReader != null && this.MasterReader is OsdpReaderInfo && this.Item is OsdpReaderInfo ||
                    this.MasterReader != null && this.MasterReader is OsdpReaderInfo && this.Item.AlternativeReader)
                {
                    if (this.MasterReader == null)
                    {
                        // This is the key of a linked secondary or slave reader, or null when
                        // there is none.
                        string alternateOrSecondaryReaderKey = this.Item?.ObjectLinks?.Where(x => x.Relation == "Secondary Reader" || x.Relation == "Slave").Select(y => y.LinkedObjectKey).FirstOrDefault();
                        var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream);
                        // The item itself, its linked reader, any reader that links back to the
                        // item and all alternative readers are skipped, so their addresses stay
                        // selectable.
                        UsedAddresses = new ObservableCollection<int>(peripherals.OfType<DorveviaReaderInfo>().Where(x => x.Key != this.Item.Key && x.Key != alternateOrSecondaryReaderKey && !x.ObjectLinks.Any(y => y.LinkedObjectKey == this.Item.Key) && !x.AlternativeReader).Select(x => x.SioIndex));
                    }
                    else
                    {
                        var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream);
                        // The master reader is skipped so that its address is not counted as
                        // taken.
                        UsedAddresses = new ObservableCollection<int>(peripherals.OfType<DorveviaReaderInfo>().Where(x => x.Key != this.Item.Key && x.Key != this.MasterReader.Key).Select(x => x.SioIndex));
                    }
                }
                else
                {
                    var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream);
                    UsedAddresses = new ObservableCollection<int>(peripherals.OfType<DorveviaReaderInfo>().Where(x => x.Key != this.Item.Key).Select(x => x.SioIndex));
                }


                if (Downstream is Mr52Info downstreamInfo && GlobalContext.IsSeries3(downstreamInfo))
                {
                    // Because of != true, a null ObjectLinks counts as having no "Reader" link.
                    if (this.Item is OsdpReaderInfo && MasterReader == null && this.Item.ObjectLinks?.Any(x => x.Relation == "Reader") != true)
                    {
                        // A slave reader sees every index except its current SioIndex as used, so
                        // at most its own address stays available.
                        if (IsSlaveReader)
                            UsedAddresses = new ObservableCollection<int>(Enumerable.Range(0, MaxReaders).Where(x => x != SioIndex));

                        // Concat may add duplicates, but the later Except removes them.
                        UsedAddresses = new ObservableCollection<int>(UsedAddresses.Concat(new int[] { 2, 3 }));
                    }
                    else
                    {
                        // In this branch, OSDP items that have a master or a "Reader" link keep
                        // addresses 2 and 3.
                        if (!(this.Item is OsdpReaderInfo))
                            UsedAddresses = new ObservableCollection<int>(UsedAddresses.Concat(new int[] { 2, 3 }));
                    }


                    // For example, with MaxReaders 4 and used {1, 2, 3}, only 0 remains, labelled
                    // "0 (Reader 1)".
                    AvailableAddresses = new ObservableCollection<TwoWayBindableTuple<int, string>>(Enumerable.Range(0, MaxReaders).Except(UsedAddresses).Select(x => new TwoWayBindableTuple<int, string>() { Item = x, Label = string.Format("{0} (Reader {1})", x, x + 1) }));
                }
                else
                    AvailableAddresses = new ObservableCollection<TwoWayBindableTuple<int, string>>(Enumerable.Range(0, MaxReaders).Except(UsedAddresses).Select(x => new TwoWayBindableTuple<int, string>() { Item = x, Label = string.Format("{0} (Reader {1})", x, x + 1) }));

                // For a new reader, the current choice is replaced when it is unset or no longer
                // available.
                if (this.Item.Key == null && (!IsInitialized || SioIndex == -1 || !AvailableAddresses.Any(x => x.Item == SioIndex)))
                {
                    // This falls back to -1 when no address is free.
                    SioIndex = AvailableAddresses.Select(x => x.Item).Any() ? AvailableAddresses.Select(x => x.Item).First() : -1;
                }

                // This overrides the pick above, so a new reader with a master on a Rim2E device
                // always sits two addresses after its master.
                if (Downstream != null && Downstream is Rim2EInfo && MasterReader != null && string.IsNullOrEmpty(Key))
                {
                    SioIndex = MasterReader.SioIndex + 2;
                }
                RaisePropertyChanged(() => IsSlaveReaderAdded);
                RaisePropertiesChanged(() => IsOsdpReaderHidden, () => IsReaderHidden);
            }
            catch (Exception er)
            {
                // During initialization the error propagates to the caller; after that it is only
                // reported through GlobalContext.HandleException.
                if (!IsInitialized)
                    throw er;
                else
                    GlobalContext.HandleException(er, "ReaderViewModel", "LoadUsedAddresses");
            }
        }
    }
}
