/*
 * Opens a modal editor for an LDAP query's person-field mapping that works on copies. ShowDialog
 * clones the mapping dictionary and copies the query's assigned custom forms and change trackers
 * into new local collections, then shows the window. When the window closes with OnClosed still
 * attached, the copies are written back into the query; Ok detaches OnClosed before closing.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class PersonMappingViewModel : PanelViewModel
    {
        ObservableCollection<AssociationViewModel> AssignedCustomForms { get; set; } = new ObservableCollection<AssociationViewModel>();
        List<DocumentViewModel<LdapQueryInfo>.ChangeTracker> ChangeTracker { get; set; } = new List<DocumentViewModel<LdapQueryInfo>.ChangeTracker>();
        private PersonMappingView PersonMappingView { get; set; }
        private Dictionary<string, string> PersonFieldsMapping { get; set; }
        public virtual LdapAgentViewModel LdapAgent { get; set; }
        public virtual LdapQueryViewModel LdapQuery { get; set; }

        public static PersonMappingViewModel ShowDialog(
            LdapAgentViewModel ldapAgent,
            LdapQueryViewModel ldapQuery)
        {
            var viewModel = ViewModelSource.Create<PersonMappingViewModel>(() => new PersonMappingViewModel());
            viewModel.LdapAgent = ldapAgent;
            viewModel.LdapQuery = ldapQuery;
            // Must follow the LdapQuery assignment: the mapping is read from the parameter, but
            // the two lists are read through the LdapQuery property.
            viewModel.CloneLdapQuery(ldapQuery);
            viewModel.PersonMappingView = new PersonMappingView { Owner = GlobalContext.MainView };
            viewModel.PersonMappingView.DataContext = viewModel;
            // Attached before ShowDialog, which blocks until the window closes.
            viewModel.PersonMappingView.Closed += viewModel.OnClosed;
            viewModel.PersonMappingView.ShowDialog();
            return viewModel;
        }

        private void CloneLdapQuery(LdapQueryViewModel ldapQuery)
        {
            // The dictionary is cloned through GlobalContext.Clone, while the lists are new
            // collections holding the same elements as the query's lists.
            PersonFieldsMapping = (Dictionary<string, string>)GlobalContext.Clone(ldapQuery.PersonFieldsMapping);
            foreach (var item in LdapQuery.AssignedCustomForms)
                AssignedCustomForms.Add(item);
            foreach (var item in LdapQuery.ChangeTrackers)
                ChangeTracker.Add(item);
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void Ok()
        {
            // Detaching first means this close does not run OnClosed.
            PersonMappingView.Closed -= OnClosed;
            PersonMappingView.Close();
        }

        public void Cancel()
        {
            PersonMappingView.Close();
        }
        void OnClosed(object sender, EventArgs e)
        {
            // Replaces the query's mapping, forms and trackers with this instance's collections,
            // then detaches itself so it runs at most once.
            LdapQuery.PersonFieldsMapping = PersonFieldsMapping;
            LdapQuery.AssignedCustomForms = AssignedCustomForms;
            LdapQuery.ChangeTrackers = ChangeTracker;
            PersonMappingView.Closed -= OnClosed;
        }

    }
}
