/*
 * Runs a modal dialog that either creates a floor in a folder or renames an existing one, then
 * broadcasts a RefreshRequired message. ShowDialog stores the folder, the optional preset floor
 * number and the floors already assigned, then blocks until the view closes. Ok first validates
 * the floor number and then chooses between AddFloorAsync and UpdateFloorAsync. Validation
 * failures are thrown as CreateFloorException and shown as warnings, and any other exception is
 * shown as an error. In both cases the dialog stays open, and it closes only after a successful
 * save.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class CreateFloorViewModel : PanelViewModel
    {
        private CreateFloorView CreateFloorView { get; set; }
        public string FloorName { get; set; }
        public int? FloorNumber { get; set; }
        public FloorInfo Floor { get; set; }
        public bool HasFloorNumber { get; set; }
        public FloorItemViewModel[] AssignedFloors { get; set; }

        /// <summary>
        /// HasFloorNumber records whether the caller supplied a number. That flag later forces the
        /// create path, even when an assigned list is also given.
        /// </summary>
        public static CreateFloorViewModel ShowDialog(FolderInfo folder, int? floorNumber = default(int?), FloorItemViewModel[] assigned = null)
        {
            var viewModel = ViewModelSource.Create(() => new CreateFloorViewModel());

            viewModel.Folder = folder;
            viewModel.FloorNumber = floorNumber;
            viewModel.HasFloorNumber = floorNumber.HasValue;
            viewModel.AssignedFloors = assigned;

            viewModel.CreateFloorView = new CreateFloorView()
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel
            };

            viewModel.CreateFloorView.ShowDialog();

            return viewModel;
        }
        protected override async Task Initialize()
        {
            await Task.CompletedTask;
        }

        public async Task Ok()
        {
            try
            {
                if (FloorNumber == null)
                {
                    throw new CreateFloorException()
                    {
                        CreateFloorMessage = Properties.Resources.Valid_Floor_Number,
                        FloorHeader = Properties.Resources.Valid_Floor
                    };
                }

                // With an assigned list, the number must match an entry there. For example, if
                // floors 1 and 2 are assigned, entering 5 raises the "not on reader" warning and
                // nothing is saved.
                if (AssignedFloors != null && !AssignedFloors.Any(x => x.FloorNumber == FloorNumber.Value))
                {
                    throw new CreateFloorException()
                    {
                        CreateFloorMessage = Properties.Resources.Floor_Not_On_Reader,
                        FloorHeader = Properties.Resources.Not_On_Reader
                    };
                }

                // A preset number or a missing list means a new floor is always added. The Object
                // field of the message carries the chosen floor number.
                if (HasFloorNumber || AssignedFloors == null)
                {
                    // New Floor
                    Floor = await GlobalContext.Client.AddFloorAsync(Folder, new FloorInfo { CommonName = FloorName });
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(FloorInfo), ItemKey = Floor.Key, Object = FloorNumber, CommonName = Floor.CommonName, Action = "AddedNewFloor" });

                    this.CreateFloorView.Close();
                }
                else
                {
                    if (AssignedFloors != null)
                    {
                        // The earlier check guarantees a matching entry exists, but its Floor may
                        // be null, and the fallback then yields a key-less FloorInfo that is
                        // created. Duplicate floor numbers make SingleOrDefault throw, which ends
                        // in the general error handler.
                        var floor = AssignedFloors.SingleOrDefault(x => x.FloorNumber == FloorNumber.Value)?.Floor ?? new FloorInfo { CommonName = FloorName };

                        // new floor
                        if (floor.Key == null)
                        {
                            Floor = await GlobalContext.Client.AddFloorAsync(Folder, new FloorInfo { CommonName = FloorName });
                            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(FloorInfo), ItemKey = Floor.Key, Object = FloorNumber, CommonName = Floor.CommonName, Action = "AddedNewFloor" });

                            this.CreateFloorView.Close();
                        }
                        else // updated floor
                        {
                            // An existing floor is renamed in place and updated. Its message uses
                            // the same action text as a newly added floor.
                            floor.CommonName = FloorName;
                            await GlobalContext.Client.UpdateFloorAsync(floor);
                            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(FloorInfo), ItemKey = floor.Key, Object = FloorNumber, CommonName = floor.CommonName, Action = "AddedNewFloor" });
                            this.CreateFloorView.Close();
                        }
                    }
                }
            }
            catch (CreateFloorException ex)
            {
                DXMessageBox.Show(ex.CreateFloorMessage, ex.FloorHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ModifyElevatorFloorViewModel), nameof(Ok)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        public void Cancel()
        {
            this.CreateFloorView.Close();
        }
    }

    /// <summary>
    /// Carries the warning text and caption shown by the handler in Ok; the base exception message
    /// is not set.
    /// </summary>
    public class CreateFloorException : Exception
    {
        public string CreateFloorMessage { get; set; }
        public string FloorHeader { get; set; }
    }
}
