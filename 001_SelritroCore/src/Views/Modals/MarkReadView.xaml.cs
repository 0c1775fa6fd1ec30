/*
 * Shows a modal with four date choices (this month, past month, unknown, custom) and highlights
 * whichever one matches the view model's SelectedDate. The chosen button and its label fade to
 * full opacity over 100 ms, and the other choices dim to 0.5. The custom-date button is instead
 * switched between two visual states, and its text is reset each time. The view re-applies the
 * highlight on every SelectedDate change through a PropertyChanged subscription that is added in
 * the constructor and attach, and removed on detach.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkReadView : ContentPageBase<MarkReadViewModel>
    {
        public MarkReadView(IViewModel vm) : base(vm)
        {
            // InitializeComponent must run first, because FocusSelectedDate reads and animates the
            // named XAML elements that it creates.
            InitializeComponent();

            // The initial highlight is applied before subscribing, so the starting choice is shown
            // even if SelectedDate never changes.
            FocusSelectedDate();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        #region Overrides

        protected override void OnAttached()
        {
            // Removing the handler before adding it keeps exactly one subscription, even though
            // the constructor already added one, so each change is not handled twice.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDetached()
        {
            // Detaching unsubscribes, so a page that is off screen stops reacting to view model
            // changes.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        #endregion

        #region Event Handlers

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedDate triggers a refresh, so a change to CustomDate alone does not
            // update the custom button's text until SelectedDate changes.
            if (e.PropertyName == nameof(ViewModel.SelectedDate))
            {
                FocusSelectedDate();
            }
        }

        #endregion

        #region Private Methods

        private void FocusSelectedDate()
        {
            // Because default shares the ThisMonth branch, any enum value not listed here
            // highlights this month.
            switch (ViewModel.SelectedDate)
            {
                case CommonEnums.DateReadAt.ThisMonth:
                default:
                    FocusThisMonthButton();
                    break;
                case CommonEnums.DateReadAt.PastMonth:
                    FocusPastMonthButton();
                    break;
                case CommonEnums.DateReadAt.Unknown:
                    FocusUnknownButton();
                    break;
                case CommonEnums.DateReadAt.Custom:
                    FocusCustomDateButton();
                    break;
            }
        }

        private void FocusThisMonthButton()
        {
            thisMonthButton.FadeTo(1, 100);
            thisMonthLabel.FadeTo(1, 100);

            // Only elements at exactly opacity 1 are dimmed, so ones already at 0.5 are not
            // animated again. The FadeTo animations are not awaited and run side by side.
            if (pastMonthButton.Opacity == 1)
            {
                pastMonthButton.FadeTo(0.5, 100);
                pastMonthLabel.FadeTo(0.5, 100);
            }

            if (unknownButton.Opacity == 1)
            {
                unknownButton.FadeTo(0.5, 100);
                unknownLabel.FadeTo(0.5, 100);
            }

            // CustomDate modes
            if (customDateButton.Opacity == 1)
            {
                // The custom button is dimmed through a visual state rather than FadeTo. The same
                // call also refreshes its text.
                ChangeCustomDateButtonState(false);
            }
        }

        private void FocusPastMonthButton()
        {
            pastMonthButton.FadeTo(1, 100);
            pastMonthLabel.FadeTo(1, 100);

            if (thisMonthButton.Opacity == 1)
            {
                thisMonthButton.FadeTo(0.5, 100);
                thisMonthLabel.FadeTo(0.5, 100);
            }

            if (unknownButton.Opacity == 1)
            {
                unknownButton.FadeTo(0.5, 100);
                unknownLabel.FadeTo(0.5, 100);
            }

            // CustomDate modes
            if (customDateButton.Opacity == 1)
            {
                ChangeCustomDateButtonState(false);
            }
        }

        private void FocusUnknownButton()
        {
            unknownButton.FadeTo(1, 100);
            unknownLabel.FadeTo(1, 100);

            if (thisMonthButton.Opacity == 1)
            {
                thisMonthButton.FadeTo(0.5, 100);
                thisMonthLabel.FadeTo(0.5, 100);
            }

            if (pastMonthButton.Opacity == 1)
            {
                pastMonthButton.FadeTo(0.5, 100);
                pastMonthLabel.FadeTo(0.5, 100);
            }

            // CustomDate modes
            if (customDateButton.Opacity == 1)
            {
                ChangeCustomDateButtonState(false);
            }
        }

        private void FocusCustomDateButton()
        {
            // CustomDate modes
            ChangeCustomDateButtonState(true);

            if (thisMonthButton.Opacity == 1)
            {
                thisMonthButton.FadeTo(0.5, 100);
                thisMonthLabel.FadeTo(0.5, 100);
            }

            if (pastMonthButton.Opacity == 1)
            {
                pastMonthButton.FadeTo(0.5, 100);
                pastMonthLabel.FadeTo(0.5, 100);
            }

            if (unknownButton.Opacity == 1)
            {
                unknownButton.FadeTo(0.5, 100);
                unknownLabel.FadeTo(0.5, 100);
            }
        }

        private void ChangeCustomDateButtonState(bool isFocused)
        {
            if (isFocused)
            {
                // The state names must match states defined on customDateButton in the XAML.
                VisualStateManager.GoToState(customDateButton, "CustomDateOn");
            }
            else
            {
                VisualStateManager.GoToState(customDateButton, "CustomDateOff");
            }

            if (ViewModel.CustomDate.HasValue)
            {
                // For example, when CustomDate holds a value, the button shows it formatted by
                // DateHelper.ToDate. When it is null, the button shows the ChooseDate prompt.
                customDateButton.Text = DateHelper.ToDate(ViewModel.CustomDate.Value);
            }
            else
            {
                customDateButton.Text = Strings.Strings.ChooseDate;
            }
        }

        #endregion
    }
}
