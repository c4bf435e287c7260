/*
 * Pairs one attendee record with its person for the visitor list and flags whether the attendee's
 * card is still unexpired.
 */
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows {
  public class AttendeeListItemViewModel : InfoViewModel<AttendeeInfo> {
    public virtual PersonInfo Person {get; set;}

    public virtual CardAssignmentInfo Card {
      get => GetItemProperty(() => Card);
      set => SetItemProperty(() => Card, value);
    }

    public virtual bool CardActive {get; set;}

    public AttendeeListItemViewModel(AttendeeInfo attendeeInfo, PersonInfo person) : base(attendeeInfo) {
      Person = person;
      // A missing card or missing expiry date counts as active; a past ExpiresOn gives false.
      CardActive = (Item?.Card?.ExpiresOn ?? DateTime.MaxValue) > DateTime.UtcNow;
    }
  }
}
