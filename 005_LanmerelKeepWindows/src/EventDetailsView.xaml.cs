/*
 * Code-behind that forwards the control's Loaded and Unloaded events to its PanelViewModel
 * DataContext, awaiting the asynchronous load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Interaction logic for EventDetailsView.xaml
	/// </summary>
	public partial class EventDetailsView : UserControl
	{

		public EventDetailsView()
		{
			InitializeComponent();

			Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
			Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
		}
	}
}
