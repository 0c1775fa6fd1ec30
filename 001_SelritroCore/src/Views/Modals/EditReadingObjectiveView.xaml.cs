/*
 * Keeps the page's number entry numeric and focuses it when the view model switches to custom
 * value entry. The constructor hooks both handlers after the XAML builds the controls, and the
 * finalizer unhooks them.
 */
using System.ComponentModel;
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReadingObjectiveView : Base.ContentPageBase<EditReadingObjectiveViewModel>
    {
        #region Constructors

        public EditReadingObjectiveView(IViewModel vm) : base(vm)
        {
            // Must run before the subscriptions below, because it creates numberEntry.
            InitializeComponent();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            numberEntry.TextChanged += NumberEntry_TextChanged;
        }

        ~EditReadingObjectiveView()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            numberEntry.TextChanged -= NumberEntry_TextChanged;
        }

        #endregion

        #region Event handlers

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.CurrentState))
            {
                // Other states leave focus unchanged.
                if (ViewModel.CurrentState == CommonEnums.ReadingObjectiveEditionState.SetCustom)
                {
                    numberEntry.Focus();
                }
            }
        }

        private void NumberEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the last character is checked. Assigning Text raises TextChanged again, so
            // typing "5ab" is trimmed to "5a" and then to "5". Text with a non-digit before a
            // final digit, such as "1a3", is kept.
            if (numberEntry.Text != null && numberEntry.Text.Length > 0 && !char.IsNumber(numberEntry.Text[numberEntry.Text.Length - 1]))
            {
                numberEntry.Text = numberEntry.Text.Remove(numberEntry.Text.Length - 1);
            }
        }

        #endregion
    }
}
