/*
 * Manages the user's saved grid layouts for one application, stored on the server as per-user
 * metadata. It loads the layout set, wraps each entry in an item view model with a summary of its
 * visible columns, and lets the user rename or delete entries. Edits only touch the local Items
 * and the selected-layout name and mark the document dirty. Saving writes the whole set back and
 * broadcasts RefreshRequired, and a RefreshRequired message for GridLayout makes this view model
 * reload.
 */
using Lanmerel.Keep.WebApi.Model;
using V = Lanmerel.Keep.Windows.Properties.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Windows;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Lanmerel.Keep.Windows
{
    public class GridLayoutsViewModel : DocumentViewModel<BaseInfo>
    {
        public virtual ObservableCollection<GridLayoutsItemViewModel> Items { get; set; } = new ObservableCollection<GridLayoutsItemViewModel>();


        private GridLayoutsView GridLayoutsView { get; set; }

        /// <summary>
        /// The metadata object from the last fetch. Its SelectedItem names the active layout by
        /// common name, so rename and delete have to keep it in step.
        /// </summary>
        private GridLayout GridLayout { get; set; }

        private string Application;

        public GridLayoutsViewModel() : base(null)
        {
            this.Register<RefreshRequired>(async x =>
            {
                if (x.ForType == typeof(GridLayout))
                {
                    await LoadData();
                }
            });
        }

        /// <summary>
        /// The window is shown modally, so the returned task is already complete and the view model
        /// comes back only after the window has closed.
        /// </summary>
        public static Task<GridLayoutsViewModel> ShowDialog(FolderInfo folder, string application)
        {
            var viewModel = ViewModelSource.Create(() => new GridLayoutsViewModel());
            viewModel.GridLayoutsView = new GridLayoutsView{ Owner = GlobalContext.MainView, Title = V.Manage_Grid_Layouts };
            viewModel.GridLayoutsView.DataContext = viewModel;
            viewModel.Folder = folder;
            viewModel.Application = application;
            viewModel.GridLayoutsView.ShowDialog();
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            await LoadData();
            // Cleared after the first load so that filling the list does not count as an unsaved
            // edit.
            IsDirty = false;
        }

        private async Task LoadData()
        {
            try
            {
                GridLayout = await GlobalContext.Client.GetMetadataAsync<GridLayout>(GlobalContext.CurrentUser, Application);
                Items = new ObservableCollection<GridLayoutsItemViewModel>(GridLayout.Items.Select(x => new GridLayoutsItemViewModel(x)));
                foreach (var item in Items)
                {
                    // Each item's Value holds the layout as XML. If parsing fails, control jumps
                    // to the catch and the remaining items get no Columns summary.
                    var doc = XDocument.Parse(item.Value);
                    // Each child of any element whose name attribute is Columns is treated as a
                    // column, with its FieldName and Visible values read from children named that
                    // way. A column with no Visible entry counts as visible.
                    var info = (from XElement x in doc.Descendants() where x.Attribute("name")?.Value == "Columns" select x).Elements().Select(c => new {
                        FieldName = (from XElement x in c.Elements() where x.Attribute("name")?.Value == "FieldName" select x).FirstOrDefault()?.Value,
                        Visible = (from XElement x in c.Elements() where x.Attribute("name")?.Value == "Visible" select x).FirstOrDefault()?.Value,
                    }).Where(x => x.Visible != "false");
                    // Only the last dotted segment of a field name is shown, so
                    // Customer.Address.City becomes City before spacing is added. The names are
                    // joined with commas.
                    item.Columns = String.Join(", ", info.Select(x => x.FieldName.Split('.').Last().AddSpacesToSentence(true)));
                }
            }
            catch (Exception ex)
            {
                // A 404 means the user has no saved layouts yet, so the list stays empty.
                if (!(ex is Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException f && f.HttpStatus == System.Net.HttpStatusCode.NotFound))
                    GlobalContext.DisplayError(nameof(GridLayoutsViewModel), nameof(LoadData), ex);
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reassigning Items is not forwarded to the base handler, but every other property
            // change is.
            if (e.PropertyName != "Items")
            {
                base.OnPropertyChanged(sender, e);
            }
        }

        public void RenameLayout(GridLayoutsItemViewModel item)
        {
            if (item != null)
            {
                var dialogResult = InputDialogViewModel<RenameModel>.ShowDialog(V.Rename_Layout, new RenameModel { DisplayName = item.CommonName });
                // The input dialog is modeless, so this callback runs when its window closes, and
                // only Ok applies the new name.
                dialogResult.CallBack = x =>
                {
                    if (x == PromptButtons.Ok)
                    {
                        // Selection is tracked by name, so renaming the selected layout must also
                        // rename the selection.
                        if (GridLayout.SelectedItem == item.CommonName)
                        {
                            GridLayout.SelectedItem = dialogResult.Model.DisplayName;
                        }
                        item.CommonName = dialogResult.Model.DisplayName;
                        IsDirty = true;
                    }
                };
            }
        }

        public void DeleteLayout(GridLayoutsItemViewModel item)
        {
            // Clears the selection when the selected layout is removed, so it never names a
            // deleted entry.
            if (GridLayout.SelectedItem == item.CommonName)
            {
                GridLayout.SelectedItem = null;
            }
            Items.Remove(item);
            IsDirty = true;
        }

        public override async Task Saving()
        {
            try
            {
                // Rebuilds the stored list from the current items, which is how renames and
                // deletions reach the server.
                GridLayout.Items = new ObservableCollection<GridLayoutItem>(Items.Select(x => x.Item));
                await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, Application, GridLayout, false);
                this.Send<RefreshRequired>(new RefreshRequired { ForType = typeof(GridLayout) });
                // Dirty is cleared only after a successful send. On failure the error is shown and
                // the edits stay pending.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GridLayoutsViewModel), nameof(Saving)), V.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void Close()
        {
            base.Close();
            GridLayoutsView.Close();
        }
    }
}
