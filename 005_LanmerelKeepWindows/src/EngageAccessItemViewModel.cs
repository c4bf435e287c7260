/*
 * Edits one access entry: a person, a reader and a choice among 16 numbered access schedules, with
 * validation at submit time through INotifyDataErrorInfo. The constructor builds the schedule list
 * and, when a person key is given, a preselected Person that is also the only entry of Items. A
 * change to Person.Key looks up the matching search result and copies its Item onto Person.
 * Setting IsSubmitting to true switches on the required-field checks in GetErrors, and the editor
 * mode chosen at construction decides which fields are required.
 */
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lanmerel.Keep.Windows
{
    public class EngageAccessItemViewModel : ViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Fixed at construction, this decides which rules GetErrors applies: true requires
        /// ReaderKey and ScheduleIndex, and false requires PersonKey.
        /// </summary>
        private bool IsPersonEditor { get; set; }

        public AssociationViewModel Person
        {
            get { return GetProperty(() => Person); }
            set
            {
                SetProperty(() => Person, value);
                // Each Person that is assigned gets PersonPropertyChanged attached, so key changes
                // on it keep its Item in step.
                Person.PropertyChanged += PersonPropertyChanged;
            }
        }

        private void PersonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Person.Key))
            {
                // Takes the Item of the search result whose key matches the new key. With no match
                // Item becomes null, and two results with the same key make SingleOrDefault throw.
                Person.Item = Person.SearchResults.SingleOrDefault(x => x.Key == Person.Key)?.Item;
            }
        }

        public string PersonKey
        {
            get { return Person.Key; }
            set
            {
                Person.Key = value;
                RaisePropertyChanged(() => PersonKey);
            }
        }

        public ObservableCollection<AssociationViewModel> Items
        {
            get { return GetProperty(() => Items); }
            set { SetProperty(() => Items, value); }
        }

        public ObservableCollection<EngageAccessScheduleItemViewModel> AccessSchedules
        {
            get { return GetProperty(() => AccessSchedules); }
            set { SetProperty(() => AccessSchedules, value); }
        }

        public string ReaderKey
        {
            get { return GetProperty(() => ReaderKey); }
            set
            {
                SetProperty(() => ReaderKey, value);
            }
        }


        public int? ScheduleIndex
        {
            get { return GetProperty(() => ScheduleIndex); }
            set { SetProperty(() => ScheduleIndex, value); }
        }

        public EngageAccessItemViewModel(bool isPersonEditor = false, string personKey = null, string personCommonName = null, int[] accessScheduleIndexes = null, string inFolderKey = null)
        {
            IsPersonEditor = isPersonEditor;
            Person = new AssociationViewModel(null, true);
            // Builds entries for indexes 0 to 15. An entry starts selected only if
            // accessScheduleIndexes contains its index, so a null array selects none. Any property
            // change on an entry re-raises AccessSchedules on this object.
            AccessSchedules = new ObservableCollection<EngageAccessScheduleItemViewModel>(Enumerable.Range(0, 16).Select((x) => new EngageAccessScheduleItemViewModel(x, accessScheduleIndexes?.Contains(x) ?? false,
                new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs e) =>
                {
                    RaisePropertyChanged(() => AccessSchedules);
                }))));
            if (personKey != null)
            {
                PersonKey = personKey;
                // The href is built from the two keys, so folder "f1" and person "p9" give
                // /api/f/f1/people/p9.
                this.Person = new AssociationViewModel(new PersonInfo()
                {
                    Key = personKey,
                    CommonName = personCommonName,
                    InFolderKey = inFolderKey,
                    Href = $"/api/f/{inFolderKey}/people/{personKey}"
                }, true);
                this.Items = new ObservableCollection<AssociationViewModel>(new AssociationViewModel[] { Person });
            }

        }

        private bool isSubmitting;

        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                // Also re-raises the three validated properties, so their bindings refresh against
                // the new submission state.
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => PersonKey);
                RaisePropertyChanged(() => ReaderKey);
                RaisePropertyChanged(() => ScheduleIndex);
            }
        }

        /// <summary>
        /// Returns at most one message. With a null propertyName every rule is tried in the order
        /// PersonKey, ReaderKey, ScheduleIndex, and the first failure wins. Nothing is reported
        /// until IsSubmitting is true. For example, a person editor that submits with a reader
        /// chosen but ScheduleIndex null gets the schedule message. When nothing fails the result
        /// is null, and HasErrors relies on that.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(PersonKey))
            {
                if (IsSubmitting && !IsPersonEditor && PersonKey == null)
                {
                    return new[] { Properties.Resources.Please_select_a_person };
                }
            }
            if (propertyName == null || propertyName == nameof(ReaderKey))
            {
                if (IsSubmitting && IsPersonEditor && ReaderKey == null)
                {
                    return new[] { Properties.Resources.Please_select_a_reader };
                }
            }
            if (propertyName == null || propertyName == nameof(ScheduleIndex))
            {
                if (IsSubmitting && IsPersonEditor)
                {
                    if (ScheduleIndex == null)
                    {
                        return new[] { Properties.Resources.Please_select_a_schedule };
                    }
                }
            }
            return null;
        }

        public bool HasErrors
        {
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
