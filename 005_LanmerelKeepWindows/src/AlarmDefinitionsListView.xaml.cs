/*
 * Code-behind for the alarm definitions grid that prints the grid on request and stops listening
 * once its panel closes. The constructor registers a print handler under Tokens.Print.
 * DataContextChanged keeps a PropertyChanged subscription on the current view model, and that
 * subscription unregisters the control when IsClosed becomes true.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class AlarmDefinitionsListView : UserControl
    {
		AlarmDefinitionsListViewModel AlarmDefinitionsListViewModel { get; set; }

        public AlarmDefinitionsListView()
        {
            InitializeComponent();
			
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
                // The report title combines the list report name with the folder's common name,
                // read through the view model captured on DataContextChanged.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)AlarmDefinitionsList.View, $"{Properties.Resources.Alarm_Definitions_List_Report} {Properties.Resources._in} {AlarmDefinitionsListViewModel.Folder.CommonName}");
			});

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching before reassigning leaves no handler on a view model this control no
            // longer shows.
            if (AlarmDefinitionsListViewModel != null)
                AlarmDefinitionsListViewModel.PropertyChanged -= PropertyChanged;
            AlarmDefinitionsListViewModel = (AlarmDefinitionsListViewModel)DataContext;
			if (AlarmDefinitionsListViewModel != null)
				AlarmDefinitionsListViewModel.PropertyChanged += PropertyChanged;
        }

		void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(PanelViewModel.IsClosed))
            {
				if (AlarmDefinitionsListViewModel.IsClosed)
					Messenger.Default.Unregister(this);
            }
		}
    }
}
