/*
 * A search page that adds a text entry to the custom navigation bar when constructed and fills an
 * autocomplete list from either suggestions or search history. Handlers are subscribed in
 * OnAttached and removed in OnDetached, so view model changes, list taps and the entry's Completed
 * event reach the page only while it is attached. Non-empty suggestions take priority over
 * history. When non-empty history is shown instead, a header with a delete button sits above it.
 * Tapping an item or completing the entry runs a view model command.
 */
using System;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchView : ContentPageBase<SearchViewModel>
    {
        /// <summary>
        /// Created in code by BuildCustomNavBar, not declared in XAML, so it stays null until the
        /// constructor has run.
        /// </summary>
        private Entry entry;
        /// <summary>
        /// Built on first use and reused on later history refreshes.
        /// </summary>
        private AbsoluteLayout searchHistoryHeader;

        public SearchView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it adds the entry to navBar, which the
            // XAML creates.
            BuildCustomNavBar();
        }

        protected override void OnAttached()
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            autoCompleteList.ItemSelected += AutoCompleteList_ItemSelected;
            entry.Completed += Entry_Completed;

            entry.Focus();
        }

        protected override void OnDetached()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            autoCompleteList.ItemSelected -= AutoCompleteList_ItemSelected;
            entry.Completed -= Entry_Completed;

            entry.Unfocus();
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two properties rebuild the list; other property changes are ignored.
            if(e.PropertyName == nameof(ViewModel.MySuggestions) || e.PropertyName == nameof(ViewModel.MyHistory))
            {
                SetSuggestions();
            }
        }

        void AutoCompleteList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null; this guard keeps
            // that second event from running the command.
            if (e.SelectedItem == null)
                return;

            // Cleared so the same row can be tapped again and still raise the event.
            autoCompleteList.SelectedItem = null;
            ViewModel.SuggestSelectedCommand.Execute(e.SelectedItem);
        }

        void BuildCustomNavBar()
        {
            
            entry = new Entry()
            {
                Placeholder = Strings.Strings.SearchPlaceholder,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholder"],
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Keyboard = Keyboard.Text,
                FontSize = 18
            };

            // Platforms other than iOS and Android keep the entry's default margin.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    entry.Margin = new Thickness(60, 0, 48, 6);
                    break;
                case Device.Android:
                    entry.Margin = new Thickness(60, 0, 48, 0);
                    break;
            }

            // The source is given explicitly, so the binding uses the BindingContext present at
            // this moment and won't follow a later BindingContext change.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(SearchViewModel.TextToSearch), BindingMode.TwoWay, source: BindingContext));

            entry.Effects.Add(new EntryBorderlessEffect() { Padding = new Thickness(10, 4) });
            entry.Effects.Add(new EntrySelectFocusEffect());

            double topMargin = 1;
            if(Device.RuntimePlatform == Device.Android)
            {
                topMargin = 0.5;
            }        

            // X is absolute 0 and the width spans the bar. Y of 1 aligns the entry to the bottom,
            // while Android's 0.5 centres it. The height adds the bottom margin: 32 + 6 = 38 on
            // iOS and 32 + 0 = 32 on Android.
            AbsoluteLayout.SetLayoutBounds(entry, new Rectangle(0, topMargin, 1, 32 + entry.Margin.Bottom));
            AbsoluteLayout.SetLayoutFlags(entry, AbsoluteLayoutFlags.WidthProportional| AbsoluteLayoutFlags.YProportional);

            navBar.Children.Add(entry);
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            ViewModel.SearchCommand.Execute(null);
        }

        private void SetSuggestions()
        {
            if (ViewModel.MySuggestions != null && ViewModel.MySuggestions.Any())
            {
                // A new collection copies the current items, so the list only changes when a
                // property notification calls this again.
                autoCompleteList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<SuggestSearch>(ViewModel.MySuggestions);
                autoCompleteList.Header = null;
            } else
            {
                // Reached when suggestions are null or empty.
                autoCompleteList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<SuggestSearch>(ViewModel.MyHistory);

                if(ViewModel.MyHistory.Count > 0)
                {
                    if (searchHistoryHeader == null)
                        searchHistoryHeader = BuildHistoryHeader();

                    autoCompleteList.Header = searchHistoryHeader;
                }
                else
                {
                    autoCompleteList.Header = null;
                }
            }
        }

        private AbsoluteLayout BuildHistoryHeader()
        {
            var label = new Label()
            {
                Text = Strings.Strings.RecentSearches,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                FontSize = 16,
                Margin = new Thickness(16, 0),
                VerticalTextAlignment = TextAlignment.Center
            };

            if (Device.RuntimePlatform == Device.Android)
                label.FontFamily = "sans-serif-medium";
            else
                label.FontAttributes = FontAttributes.Bold;

            // All values are proportional, so the label fills the whole header and its text is
            // centred vertically.
            AbsoluteLayout.SetLayoutBounds(label, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.All);

            var imageButton = new ImageButton()
            {
                Source = "delete.png",
                Padding = new Thickness(11),
                Margin = new Thickness(0,0,4,0)
            };

            imageButton.Effects.Add(new ButtonPressEffect() { RippleShape = CommonEnums.RippleShape.CircleDark });

            imageButton.Command = new Command(() =>
            {
                // The null-conditional call does nothing if no delete command is set.
                ViewModel.DeleteHistoryCommand?.Execute(null);
            });

            // X of 1 pins the button to the right edge and Y of 0.5 centres it. Its 44 by 40 size
            // is absolute.
            AbsoluteLayout.SetLayoutBounds(imageButton, new Rectangle(1, 0.5, 44, 40));
            AbsoluteLayout.SetLayoutFlags(imageButton, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            var line = new BoxView()
            {
                BackgroundColor = (Color)Application.Current.Resources["Separator"]
            };

            // A one-unit-high, full-width line at the bottom acts as the separator under the
            // header.
            AbsoluteLayout.SetLayoutBounds(line, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(line, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

            return new AbsoluteLayout()
            {
                HeightRequest = 50,
                Children = { label, imageButton, line }
            };
        }
    }
}
