/*
 * Lets the user choose links to add or remove for one permission in a modal window and writes the
 * choice back onto that permission. LinkingItemViewModel is one row with Add and Remove
 * checkboxes. LinkingViewModel loads its rows from GlobalContext before showing the window, and Ok
 * turns the checked rows into action strings.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class LinkingItemViewModel : ViewModel
    {

        public string CommonName
        {
            get { return GetProperty(() => CommonName); }
            set { SetProperty(() => CommonName, value); }
        }

        public bool Add
        {
            get { return GetProperty(() => Add); }
            set { SetProperty(() => Add, value); }
        }

        public bool Remove
        {
            get { return GetProperty(() => Remove); }
            set { SetProperty(() => Remove, value); }
        }

    }

    public class LinkingViewModel : ViewModel
    {
        public virtual ObservableCollection<LinkingItemViewModel> Links { get; set; }= new ObservableCollection<LinkingItemViewModel>();
        private LinkingView LinkingView { get; set; }
          private PermissionItemViewModel Permission { get; set; }
        public PromptButtons ButtonResult { get; set; }
        /// <summary>
        /// Initialize must run before the window opens, because the blocking ShowDialog call binds
        /// and displays Links immediately.
        /// </summary>
        public static LinkingViewModel ShowDialog(PermissionItemViewModel permission)
        {


            LinkingViewModel viewModel = ViewModelSource.Create<LinkingViewModel>();
            viewModel.Permission = permission;
            viewModel.Initialize();

            viewModel.LinkingView = new LinkingView { Owner = GlobalContext.MainView, Title = Properties.Resources.Linking };
            viewModel.LinkingView.DataContext = viewModel;
            viewModel.LinkingView.ShowDialog();
            return viewModel;
        }

        private void Initialize()
        {
            Links = GlobalContext.GetLinksForPermission(Permission);
        }

        public void Ok()
        {
            // All AddLink entries come first, then all RemoveLink entries, each in row order, with
            // spaces stripped from the name. A row "Front Door" with both boxes checked yields
            // "AddLink:FrontDoor" and "RemoveLink:FrontDoor". Unchecked rows give null and are
            // filtered out, so no checks give an empty array.
            string[] linkingItems = Links.Select(x =>
            {
                if (!x.Add)
                    return null;

                return ("AddLink:" + x.CommonName).Replace(" ","");
            }).Concat(Links.Select(x =>
                {
                    if (!x.Remove)
                        return null;

                    return ("RemoveLink:" + x.CommonName).Replace(" ", "");

                })).Where(x => x != null).ToArray();
            // The permission's whole Linking list is replaced before SetActions runs on it.
            Permission.Linking = linkingItems;
            Permission.SetActions();
           
            // ButtonResult stays at its default unless Ok is used, and closing the window any
            // other way leaves Permission unchanged.
            ButtonResult = PromptButtons.Ok;
            LinkingView.Close();
        }
    }
}
