/*
 * Wraps one event message as an alarm row on the floorplan, linked to the hardware item it belongs
 * to, and derives a display status from the message's acknowledgements. Create builds the instance
 * through ViewModelSource and then sets the hardware, colour and text.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Client = Lanmerel.Keep.WebApi.Wrapper.Client;

namespace Lanmerel.Keep.Windows
{
	public class FloorPlanAlarmItemViewModel : BaseViewModel<EventMessageData>
	{
		public virtual FloorplanHardwareItemViewModel Hardware { get; set; }
		public virtual string StatusText { get; set; }
		public virtual string StatusColor { get; set; }
		/// <summary>
		/// Short local date and short local time, joined by one space.
		/// </summary>
		public virtual string OccurredOn => Item.OccurredOn.ToLocalTime().ToShortDateString() + " " + Item.OccurredOn.ToLocalTime().ToLocalTime().ToShortTimeString();

		/// <summary>
		/// Order matters: a closing acknowledgement wins over everything. Null acknowledgements
		/// count as not viewed, so a message that requires acknowledgement shows Active and one
		/// that does not shows null.
		/// </summary>
		public virtual string Status
		{
			get
			{
				if (Item.AlarmAcknowledgements?.Any(x=>x.CloseEvent) == true)
				{
					return Resources.Closed;
				}

				if (Item.AlarmAcknowledgements?.Any(x=>x.Comment == Resources.Alarm_viewed) != true)
				{
					if (Item.RequiresAcknowledgement)
					{
						return Resources.Active;
					}

					return null;
				}

				return Resources.Acknowledged;
			}
		}

		protected FloorPlanAlarmItemViewModel(EventMessageData eventMessageData) : base(eventMessageData)
		{
		}

		public static FloorPlanAlarmItemViewModel Create(EventMessageData eventMessageData, FloorplanHardwareItemViewModel hardware, string statusColor, string message)
		{
			// The protected constructor is reached only through ViewModelSource, whose proxy makes
			// the virtual properties raise change notifications; the three values are assigned on
			// that proxy afterwards.
			var vm = ViewModelSource.Create(() => new FloorPlanAlarmItemViewModel(eventMessageData));
			vm.Hardware = hardware;
			vm.StatusColor = statusColor;
			vm.StatusText = message;
			return vm;
		}
	}
}
