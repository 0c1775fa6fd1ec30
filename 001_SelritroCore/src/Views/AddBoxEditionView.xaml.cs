/*
 * Lists box editions under four tabs and builds a search entry inside the navigation bar the first
 * time it is needed. The constructor fills the tab control and selects the tab that matches the
 * view model's mode. OnAttached and OnDetached pair each event subscription with its removal. The
 * first nav action creates the search box on its first click and clears its text on later clicks,
 * while the text handler shows or hides the close icon. When the last loaded row appears, the view
 * model is asked to load more.
 */
using System;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddBoxEditionView : ContentPageBase<AddBoxEditionViewModel>
    {

        /// <summary>
        /// Stays null until the first action button is clicked, and whether it is null decides if
        /// that button builds the box or clears it.
        /// </summary>
        Entry searchBox;

        public AddBoxEditionView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            var tabSettings = new System.Collections.ObjectModel.ObservableCollection<TabSetting>
            {
                new TabSetting { Name = CommonEnums.BoxEditions.Owned.ToString(), Caption = Strings.Strings.IOwn},
                new TabSetting { Name = CommonEnums.BoxEditions.Wanted.ToString(), Caption = Strings.Strings.IWantUppercase},
                new TabSetting { Name = CommonEnums.BoxEditions.New.ToString(), Caption = Strings.Strings.NewPluralUppercase},
                new TabSetting { Name = BoxEditions.All.ToString(), Caption = Strings.Strings.AllCollections},
            };
            tabsControl.TabSettings = tabSettings;
            // Tab names come from the same enum's ToString, so a mode of Wanted selects the tab
            // named "Wanted".
            tabsControl.SelectedTabName = ViewModel.Mode.ToString();
        }

        #region OVERRIDES

        protected override void OnAttached()
        {
            navBar.FirstActionButton.Clicked += FirstActionButton_Clicked;

            // Before the first click there is no box to subscribe to; BuildSearchBox adds this
            // handler itself.
            if (searchBox != null)
            {
                searchBox.TextChanged += SearchBox_TextChanged;
            }

            editions.ItemAppearing += Editions_ItemAppearing;
            editions.ItemTapped += Editions_ItemTapped;
        }
        protected override void OnDetached()
        {
            navBar.FirstActionButton.Clicked -= FirstActionButton_Clicked;

            if (searchBox != null)
            {
                searchBox.TextChanged -= SearchBox_TextChanged;
            }

            editions.ItemAppearing -= Editions_ItemAppearing;
            editions.ItemTapped -= Editions_ItemTapped;
        }

        #endregion

        #region EVENTS
        void FirstActionButton_Clicked(object sender, EventArgs e)
        {
            if (searchBox != null)
            {
                // Clearing the text raises TextChanged with empty text, and SearchBox_TextChanged
                // then removes the close icon.
                searchBox.Text = null;
            }
            else
            {
                BuildSearchBox();

                navBar.ShowShadow = true;
                // The icon stays hidden until text is typed into the new box.
                navBar.FirstActionIcon = null;
            }
        }

        void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                navBar.FirstActionIcon = null;
            }
            else if (navBar.FirstActionIcon != "nav_close.png")
            {
                navBar.FirstActionIcon = "nav_close.png";
            }
        }

        void Editions_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips while a load is running, so one scroll to the end does not queue several
            // loads; a null or empty list has no last item.
            if (ViewModel.IsBusy || ViewModel.Editions == null || !ViewModel.Editions.Any()) return;

            // Compares against the last loaded item, so with 20 items the row at index 19
            // appearing loads the next batch.
            if (e.Item == ViewModel.Editions[ViewModel.Editions.Count - 1])
            {
                ViewModel.LoadMoreItemsCommand.Execute(null);
            }
        }

        void Editions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so a tapped row does not stay highlighted.
            editions.SelectedItem = null;
        }

        #endregion

        #region METHODS
        void BuildSearchBox()
        {
            searchBox = new Entry()
            {
                Placeholder = Strings.Strings.SearchCollections,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholder"],
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                Keyboard = Keyboard.Text,
                FontSize = 18
            };

            // Platforms other than iOS and Android keep a zero margin.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    searchBox.Margin = new Thickness(48, 0, 48, 6);
                    break;
                case Device.Android:
                    searchBox.Margin = new Thickness(52, 0, 48, 0);
                    break;
            }

            searchBox.Effects.Add(new EntryBorderlessEffect { Padding = new Thickness(10, 4) });
            searchBox.Effects.Add(new EntrySelectFocusEffect());
            // The source is fixed to the current BindingContext, so the search text is written
            // two-way to that view model's SearchText.
            searchBox.SetBinding(Entry.TextProperty, new Binding("SearchText", BindingMode.TwoWay, source: BindingContext));
            // Subscribed here because OnAttached ran while searchBox was still null; OnDetached
            // removes this handler later.
            searchBox.TextChanged += SearchBox_TextChanged;

            var yPosition = 1d;
            if (Device.RuntimePlatform == Device.Android)
            {
                yPosition = 0.5;
            }

            // Height is 32 plus the bottom margin, so 38 on iOS and 32 on Android; a proportional
            // Y of 1 puts it at the bottom on iOS and 0.5 centres it on Android.
            AbsoluteLayout.SetLayoutBounds(searchBox, new Rectangle(0, yPosition, 1, 32 + searchBox.Margin.Bottom));
            AbsoluteLayout.SetLayoutFlags(searchBox, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            navBar.Children.Add(searchBox);
            // Focusing at once lets the user start typing straight away.
            searchBox.Focus();
        }
        #endregion
    }
}
