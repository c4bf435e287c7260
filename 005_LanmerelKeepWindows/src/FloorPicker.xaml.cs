/*
 * Adds two WPF dependency properties to an ItemsControl, SearchItems (an untyped list, null by
 * default) and ColumnNumber (1 by default), so markup can bind or style them; the CLR properties
 * only forward to GetValue and SetValue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
	{
	/// <summary>
	/// Interaction logic for FloorPicker.xaml
	/// </summary>
	public partial class
	FloorPicker : ItemsControl
		{
		public IList SearchItems
			{
			get
				{ return (IList) GetValue (SearchItemsProperty); }

			set
				{ SetValue (SearchItemsProperty, value); }
			}

		/// <summary>
		/// The registration has no validation callback, so any int, including zero or negatives, is
		/// stored.
		/// </summary>
		public int ColumnNumber
			{
			get
				{ return (int) GetValue (ColumnNumberProperty); }

			set
				{ SetValue (ColumnNumberProperty, value); }
			}

        public static readonly DependencyProperty SearchItemsProperty =
			DependencyProperty.Register ("SearchItems", typeof (IList),
				typeof (FloorPicker), new PropertyMetadata (null));

		public static readonly DependencyProperty ColumnNumberProperty =
			DependencyProperty.Register ("ColumnNumber", typeof (int),
						typeof (FloorPicker), new PropertyMetadata (1));

		public FloorPicker ()
			{
			// Loads the markup from FloorPicker.xaml.
			InitializeComponent ();
			}
		}
	}
