/*
 * Wraps an AlarmAcknowledgementItem for binding. Comment, Key and CloseEvent read and write the
 * item through the base helpers. The image and the remaining properties live only on the view
 * model, and HasImage is derived from the image.
 */
using System;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class AlarmAcknowledgementViewModel : BaseViewModel<AlarmAcknowledgementItem>
	{
		private byte[] attachedImage;
		public string AdditionalInfo { get; }

		protected AlarmAcknowledgementViewModel(AlarmAcknowledgementItem item) : base(item)
		{
		}
		/// <summary>
		/// Instances are built through DevExpress ViewModelSource, which creates a runtime
		/// subclass; the protected constructor steers callers to this factory.
		/// </summary>
		public static AlarmAcknowledgementViewModel Create(AlarmAcknowledgementItem item = default) => ViewModelSource.Create(() => new AlarmAcknowledgementViewModel(item));
		public string ApprovedByDisplayText => Item?.User?.CommonName;
		public DateTime? LocalCreatedOn => Item?.CreatedOn?.ToLocalTime();
		public byte[] AttachedImage
		{
			get => attachedImage;
			set
			{
				// The comparison is by reference, so reassigning the same array raises nothing;
				// HasImage is notified too because it depends on this field.
				if (attachedImage == value) return;
				attachedImage = value;
				RaisePropertyChanged(() => AttachedImage);
				RaisePropertyChanged(() => HasImage);
			}
		}

		
		public string Comment { get => GetItemProperty(() => Comment); set => SetItemProperty(() => Comment, value); }
		public override string Key { get => GetItemProperty(() => Key); set => SetItemProperty(() => Key, value); }
		public DateTime CreatedOn { get; set; }
		public string DisplayColor { get; }
		public bool CloseEvent { get => GetItemProperty(() => CloseEvent); set => SetItemProperty(() => CloseEvent, value); }
		public string DisplayAs { get; set; }
		public string Url { get; set; }
		public bool HasImage => AttachedImage is not null;
	}
}
