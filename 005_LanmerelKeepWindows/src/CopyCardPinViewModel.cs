/*
 * Runs a modal picker in which the user chooses one of the cards they already have. The static
 * ShowDialog builds the view model, preselects the first card, shows the window and returns once
 * it closes. Validation goes through INotifyDataErrorInfo, and the empty-selection error is only
 * reported after Ok has been pressed, so the dialog opens without an error marker. Callers read
 * ButtonResult and CardAssignment from the returned instance.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class CopyCardPinViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        private CopyCardPinView CopyCardPinView { get; set; }
        public virtual CardAssignmentViewModel CardAssignment { get; set; }
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;
        public virtual IEnumerable<CardAssignmentViewModel> CurrentlyAssignedCards { get; set; }
        /// <summary>
        /// Blocks until the window closes. A null sequence makes FirstOrDefault throw before any
        /// window is created, and an empty one leaves CardAssignment null.
        /// </summary>
        public static CopyCardPinViewModel ShowDialog(IEnumerable<CardAssignmentViewModel> currentlyAssignedCards)
        {
            var viewModel = ViewModelSource.Create(() => new CopyCardPinViewModel());
            viewModel.CurrentlyAssignedCards = currentlyAssignedCards;
            viewModel.CardAssignment = currentlyAssignedCards.FirstOrDefault();
            viewModel.CopyCardPinView = new CopyCardPinView()
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel
            };
            viewModel.CopyCardPinView.ShowDialog();

            return viewModel;
        }
        protected override Task Initialize() => Task.CompletedTask;

        public void Ok()
        {
            // This must be set before HasErrors is read, because GetErrors reports nothing while
            // IsSubmitting is false. If validation fails, the window stays open and ButtonResult
            // stays Cancel.
            this.IsSubmitting = true;
            if (!this.HasErrors)
            {
                ButtonResult = PromptButtons.Ok;
                CopyCardPinView.Close();
            }
        }

        public void Cancel()
        {
            CopyCardPinView.Close();
        }
        bool isSubmitting = false;
        /// <summary>
        /// Also raises a change for CardAssignment, because that property's error depends on this
        /// flag.
        /// </summary>
        public bool IsSubmitting { get { return isSubmitting; } set { isSubmitting = value; RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => CardAssignment); } }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for object-level errors, and HasErrors relies on this to check the
            // single rule.
            if ((propertyName == null) || (propertyName == nameof(CardAssignment)))
                if (IsSubmitting && CardAssignment == null)
                    return new string[] { Properties.Resources.Please_select_an_item };
            return null;
        }

        public bool HasErrors { get { return ((INotifyDataErrorInfo)this).GetErrors(null) != null; } }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
