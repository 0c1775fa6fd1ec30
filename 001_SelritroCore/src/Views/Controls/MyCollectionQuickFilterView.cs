/*
 * Shows a quick filter as a rounded, pill-style button whose text and active state come from a
 * MyCollectionQuickFilter binding context. The IsActive bindable property is bound to the model,
 * and its change callback switches between the filled primary style and the outlined default
 * style. A filter with a negative Id instead shows a fixed filters icon and never takes the active
 * style.
 */
using Xamarin.Forms;

using Selritro.Core.Models;
using Selritro.Core.Helpers;
using Selritro.Core.Effects;
using Selritro.Core.Common;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionQuickFilterView : Button
    {
        #region Constructors

        public MyCollectionQuickFilterView()
        {
            HeightRequest = 36;
            CornerRadius = 4;
            FontSize = 16;
            Padding = new Thickness(16, 0);
            Effects.Add(new ButtonContentEffect { AllCaps = false, Spacing = 8 });

            SetDefaultStyle();
        }

        #endregion
        #region Properties

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        #endregion
        #region Private methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is MyCollectionQuickFilter myCollectionQuickFilter)
            {
                Text = myCollectionQuickFilter.Title;
                // The Source is set explicitly so the binding follows this exact model object. The
                // binding is one-way, from the model to this view.
                SetBinding(IsActiveProperty,
                    new Binding(nameof(MyCollectionQuickFilter.IsActive)) { Source = BindingContext });
                if (myCollectionQuickFilter.Id >= 0)
                {
                    // The property-changed callback fires only when the value actually changes, so
                    // a model that is inactive, matching the default of false, would otherwise
                    // never be styled. This call applies the state directly.
                    OnIsActiveChanged(myCollectionQuickFilter.IsActive);
                }
                else
                {
                    ImageSource = (FileImageSource)"nav_filters.png";
                }
            }
        }

        private void OnIsActiveChanged(bool isActive)
        {
            // Negative Ids are skipped, so the filters-icon button keeps the default style
            // whatever IsActive holds.
            if (BindingContext is MyCollectionQuickFilter myCollectionQuickFilter && myCollectionQuickFilter.Id >= 0)
            {
                if (isActive)
                {
                    ImageSource = (FileImageSource)"check.png";
                    BorderColor = ColorHelper.Theme("Primary");
                    BackgroundColor = ColorHelper.Theme("Primary");
                    TextColor = ColorHelper.Theme("OnPrimary");
                }
                else
                {
                    // Clearing the check icon before resetting the colours returns the button to
                    // its constructor look.
                    ImageSource = null;
                    SetDefaultStyle();
                }
            }
        }

        private void SetDefaultStyle()
        {
            BorderColor = ColorHelper.Theme("TextExtraLight");
            TextColor = ColorHelper.Theme("Text");
            // Users who are not unlimited see the button at half opacity. The active branch never
            // sets Opacity, so this value is kept while the filter is active.
            Opacity = CommonSettings.CurrentUserLogged.IsUnlimited ? 1 : 0.5;
            BorderWidth = 1;
            BackgroundColor = ColorHelper.Theme("Background");
        }

        #endregion
        #region Bindable properties

        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(
            propertyName: "IsActive",
            returnType: typeof(bool),
            declaringType: typeof(MyCollectionQuickFilterView),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnIsActivePropertyChanged);

        private static void OnIsActivePropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((MyCollectionQuickFilterView)bindable).OnIsActiveChanged((bool)newValue);

        #endregion
    }
}
