/*
 * Backs an editor document for an elevator cabin access item, translating between typed cabin text
 * such as "1-3,8" and a 255-slot boolean array on the item. On open, Initialize calls LoadData,
 * which turns the array into text, and then clears the dirty flag. Editing SelectedCabins rebuilds
 * the array, and that change marks the document dirty. Saving sets IsSubmitting so validation can
 * report a missing display name, then adds or updates the item and broadcasts a folder refresh.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;
using static Lanmerel.Keep.WebApi.Wrapper.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class KoneCabinAccessViewModel : DocumentViewModel<KoneCabinAccessInfo>, INotifyDataErrorInfo
    {
        bool isSubmitting;
        /// <summary>
        /// Reads and writes the item's CommonName, so the caption logic and the display-name
        /// validation act on the same value.
        /// </summary>
        public virtual string DisplayName
        {
            get => GetItemProperty(() => CommonName);
            set
            {
                SetItemProperty(() => CommonName, value);
                RaisePropertyChanged(() => DisplayName);
            }
        }
        public virtual bool[] ElevatorCabinAllowed
        {
            get => GetItemProperty(() => ElevatorCabinAllowed);
            set
            {
                SetItemProperty(() => ElevatorCabinAllowed, value);
                RaisePropertyChanged(() => ElevatorCabinAllowed);
            }
        }
        /// <summary>
        /// LoadCabins writes this field directly, so showing loaded data does not re-parse the text
        /// and overwrite the array.
        /// </summary>
        private string selectedCabins { get; set; }
        public virtual string SelectedCabins
        {
            get => selectedCabins;
            set
            {
                selectedCabins = value;
                OnCabinsChanged();
            }
        }

        public KoneCabinAccessViewModel() : base(null)
        {
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KoneCabinAccessViewModel), "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// The caption falls back to the new-item title only when CommonName is null, while
        /// OnPropertyChanged also treats whitespace as missing.
        /// </summary>
        public static Task<KoneCabinAccessViewModel> Create(FolderInfo folder, KoneCabinAccessInfo koneCabinAccessInfo)
        {
            return Task.FromResult(ViewModelSource.Create(() => new KoneCabinAccessViewModel
            {
                Caption = koneCabinAccessInfo.CommonName ?? Resources.New_Kone_Cabin_Access,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Sort/SortDialog_16x16.png"),
                Folder = folder,
                Item = koneCabinAccessInfo
            }));
        }

        /// <summary>
        /// Cabin numbers are 1-based, so slot i-1 holds cabin i and only 1 to 255 are kept. A range
        /// whose start is above its end, or that falls outside that span, is dropped whole. For
        /// "2-4,7", slots 1, 2, 3 and 6 become true and all others false.
        /// </summary>
        public void OnCabinsChanged()
        {
            bool[] localAllowed = new bool[255];
            if (!string.IsNullOrEmpty(SelectedCabins))
            {
                // The range alternative is tried first at each position, so "3-5" gives one range
                // match rather than two singles.
                Regex r = new Regex(@"((?<first>\d+)-(?<second>\d+))|(?<single>\d+)");
                foreach (Match m in r.Matches(SelectedCabins))
                {
                    string first = m.Groups["first"].Value;
                    string second = m.Groups["second"].Value;
                    string single = m.Groups["single"].Value;
                    if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second))
                    {
                        int c_first = int.Parse(first);
                        int c_second = int.Parse(second);
                        if (c_first > 0 && c_first <= c_second && c_second <= 255)
                        {
                            for (int i = c_first; i <= c_second; i++)
                            {
                                localAllowed[i-1] = true;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(single) && int.Parse(single) > 0 && int.Parse(single) <= 255)
                    {
                        localAllowed[int.Parse(single)-1] = true;
                    }
                }
            }
            // A fresh array is assigned even for empty text, which clears every cabin and triggers
            // the dirty marking in OnPropertyChanged.
            ElevatorCabinAllowed = localAllowed;
        }
        /// <summary>
        /// Lists the set cabins in ascending order, each followed by a comma, without collapsing
        /// runs: slots 0 and 2 set give "1,3,". Parsing that text in OnCabinsChanged gives back the
        /// same array.
        /// </summary>
        public void LoadCabins()
        {
            if (ElevatorCabinAllowed != null)
            {
                StringBuilder localSelectedCabins = new StringBuilder();
                for (int i = 0; i < ElevatorCabinAllowed.Length; i++)
                {
                    if (ElevatorCabinAllowed[i])
                    {
                        localSelectedCabins.Append((i+1).ToString()+",");
                    }
                }
                selectedCabins = localSelectedCabins.ToString();
            }
            else
            {
                selectedCabins = "";
            }
            // Raised by hand because the backing field was set directly.
            RaisePropertyChanged(() => SelectedCabins);
        }

        async Task LoadData()
        {
            LoadCabins();
            await Task.CompletedTask;
        }
        /// <summary>
        /// Save stays enabled while the item, its tags or any change tracker has pending edits.
        /// </summary>
        public override bool CanSave()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }
        public override bool CanSaveClose()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Kone_Cabin_Access;
            }
            // A name change or any new cabin array marks the document dirty.
            if (((!IsDirty && e.PropertyName == nameof(CommonName)) || e.PropertyName == nameof(ElevatorCabinAllowed)))
            {
                IsDirty = true;
            }
            base.OnPropertyChanged(sender, e);
        }
        public override async Task Saving()
        {
            try
            {
                // Errors are only reported once IsSubmitting is set, so the flag must be raised
                // before HasErrors is checked.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // An item without a key has not been stored yet, so it is added under Folder
                    // and replaced by the item the client returns.
                    if (string.IsNullOrEmpty(Item.Key))
                    {
                        Item = await GlobalContext.Client.AddKoneCabinAccessAsync(Folder, Item);
                    }
                    else if (!string.IsNullOrEmpty(Item.Key))
                    {
                        await GlobalContext.Client.UpdateKoneCabinAccessAsync(Item);
                    }
                    // Asks listeners to refresh KoneCabinAccessInfo data for this folder; an
                    // exception from the client skips this step.
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(KoneCabinAccessInfo) });
                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KoneCabinAccessViewModel), "Saving"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public override void Delete(Action action)
        {
            // The action passed in is discarded and replaced with one that deletes the item, sends
            // the same refresh message as Saving and closes the document.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteKoneCabinAccessAsync(Item);
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(KoneCabinAccessInfo) });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KoneCabinAccessViewModel), "Delete"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            base.Delete(action);
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // DisplayName is raised as well, so bound editors query GetErrors again and show
                // or clear the missing-name message.
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// A null property name asks for object-level errors and is answered like DisplayName. One
        /// message is returned only while submitting with an empty name; otherwise null, which
        /// HasErrors reads as valid.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(DisplayName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
                {
                    return new string[] { Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }

        public bool HasErrors { get { return GetErrors(null) != null; } }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
