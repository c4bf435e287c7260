/*
 * Code-behind for the global search grid. It prints the grid when a print message carries this
 * panel's key. It follows DataContext changes so that it stays subscribed to the current view
 * model, and it drops all messenger registrations once that view model closes. It also asks for
 * the next page of results when the grid is scrolled to the bottom.
 */
namespace Lanmerel.Keep.Windows
{
	using DevExpress.Mvvm;
	using DevExpress.Xpf.Core;
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for GlobalSearchView.xaml
	/// </summary>
	public partial class GlobalSearchView : UserControl
	{
		GlobalSearchViewModel GlobalSearchViewModel;

		public GlobalSearchView()
		{
			InitializeComponent();
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				// Only the panel whose view model Key matches the message's ItemKey prints, so
				// other open panels ignore it.
				if(x.ItemKey == ((PanelViewModel)DataContext).Key)
				{
					GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)SearchGrid.View,
						$"{Windows.Properties.Resources.Global_Search_Report} {Properties.Resources._in} {GlobalSearchViewModel.Folder.CommonName}");
				}
			});

			DataContextChanged += OnDataContextChanged;
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (GlobalSearchViewModel != null)
				GlobalSearchViewModel.PropertyChanged -= PropertyChanged;
			GlobalSearchViewModel = (GlobalSearchViewModel)DataContext;
			// The handler moves from the old view model to the new one.
			if (GlobalSearchViewModel != null)
				GlobalSearchViewModel.PropertyChanged += PropertyChanged;
		}

		void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(GlobalSearchViewModel.IsClosed))
			{
				if (GlobalSearchViewModel.IsClosed == true)
				{
					// Removes every messenger registration held by this view, including the print
					// handler above.
					Messenger.Default.Unregister(this);
				}
			}
		}

		private async void GridControlScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// The cast truncates the sum, so fractional offsets round down; for example an offset
			// of 800 plus a viewport of 200 gives 1000.
			var scrollPosition = (int)(e.VerticalOffset + e.ViewportHeight);
			if (e.ExtentHeight == scrollPosition)
			{
				// With 1000 reached, Search(1000) loads more only if exactly 1000 items are
				// displayed and that page has not been requested yet.
				await ((GlobalSearchViewModel)SearchGrid.DataContext).Search(scrollPosition);
			}
		}
	}
}
