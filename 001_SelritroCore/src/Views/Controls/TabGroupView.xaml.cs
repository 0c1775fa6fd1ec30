/*
 * Builds a row of tab buttons in a Grid from a TabSetting collection, with a BoxView indicator in
 * a second row that slides under the selected tab. Assigning TabSettings runs ResetTabs, which
 * rebuilds the buttons through AddTabs and then places the indicator with UpdateSelectedTab;
 * collection Add notifications only append buttons. A click sets SelectedTabName, and its change
 * handler animates the indicator and runs SelectedTabCommand. OnSizeAllocated places the selection
 * again once the buttons have real widths, can stretch the columns when AutoAdjust is on, and
 * scrolls an enclosing ScrollView to the selected tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Input for one tab: Name is matched against SelectedTabName, and Caption is shown upper-cased
    /// on the button.
    /// </summary>
    public class TabSetting
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// A Button that carries its tab's Name, so click handling and the selection loops can match it
    /// against SelectedTabName.
    /// </summary>
    public class TabButtonView : Button
    {
        public string Name { get; set; }
    }

    public class TabChangedEventArgs : EventArgs
    {
        public TabButtonView Tab { get; set; }
    }

    public partial class TabGroupView : Grid
    {
        private const int BUTTON_HEIGHT = 45;
        private const int SELECTED_INDICATOR_HEIGHT = 3;
        /// <summary>
        /// Uses OneTime as the default binding mode, so a binding supplies the initial value but
        /// tab clicks are not pushed back to its source; SelectedTabCommand is what reports a
        /// change.
        /// </summary>
        public static readonly BindableProperty SelectedTabNameProperty = BindableProperty.Create(nameof(SelectedTabName), typeof(string), typeof(TabGroupView), null, BindingMode.OneTime, propertyChanged: OnSelectedTabNameChanged);
        public static readonly BindableProperty SelectedTabCommandProperty = BindableProperty.Create(nameof(SelectedTabCommand), typeof(ICommand), typeof(TabGroupView));

        private readonly int tabPadding;
        private readonly BoxView selectedIndicator;
        private readonly Color defaultTabColor;
        private readonly Color selectedTabColor;

        private ObservableCollection<TabSetting> tabSettings;
        /// <summary>
        /// Starts true and is set false only in OnSizeAllocated, when AutoAdjust is on and the tabs
        /// are too wide; ScrollToTab scrolls only while it is false.
        /// </summary>
        private bool fullWidthTabs;
        /// <summary>
        /// Last width handled by OnSizeAllocated; -1 means none has been handled yet, so the first
        /// real width is always processed.
        /// </summary>
        private double previousWidth;

        public TabGroupView()
        {
            // Horizontal padding on each side of a button; it drops to 6 on screens narrower than
            // 360.
            tabPadding = 16;
            fullWidthTabs = true;
            previousWidth = -1;

            // Calculate the size of the buttons and fonts
            if (CommonSettings.Screenwidth < 360)
                tabPadding = 6;

            // Init colors
            defaultTabColor = (Color)Application.Current.Resources["DefaultTab"];
            // Like DefaultTab, this key must be in the application resources and hold a Color, or
            // construction fails on the lookup or the cast.
            selectedTabColor = (Color)Application.Current.Resources["SelectedTab"];
            // The field is hooked directly instead of through the TabSettings setter, so no
            // ResetTabs runs here; tabs added to this collection appear through
            // Tabs_CollectionChanged.
            tabSettings = new ObservableCollection<TabSetting>();
            tabSettings.CollectionChanged += Tabs_CollectionChanged;

            // Setup the grid
            ColumnSpacing = 0;
            RowSpacing = 0;
            // Row 0 holds the buttons and row 1 the indicator; AddTabs adds one column per tab.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = BUTTON_HEIGHT },
                new RowDefinition { Height = SELECTED_INDICATOR_HEIGHT }
            };

            // Add the selected indicator
            selectedIndicator = new BoxView
            {
                BackgroundColor = selectedTabColor,
                HorizontalOptions = LayoutOptions.Start
            };
            // The indicator starts left-aligned in column 0; AddTabs widens its span, and
            // UpdateSelectedTab sets its width and offset.
            Grid.SetColumn(selectedIndicator, 0);
            Grid.SetRow(selectedIndicator, 1);
            // The indicator is the first child, which is why ResetTabs looks for tabs only when
            // there is more than one child.
            Children.Add(selectedIndicator);
        }

        public ObservableCollection<TabSetting> TabSettings
        {
            get
            {
                return tabSettings;
            }

            set
            {
                // Unhooks the old collection first, so its later Add notifications stop creating
                // buttons.
                if (tabSettings != null)
                {
                    tabSettings.CollectionChanged -= Tabs_CollectionChanged;
                }

                tabSettings = value;

                if (tabSettings != null)
                {
                    tabSettings.CollectionChanged += Tabs_CollectionChanged;
                }

                // Rebuilds every button, even when the same collection is assigned again; a null
                // value leaves no tabs.
                ResetTabs();
            }
        }

        public string SelectedTabName
        {
            get { return (string)GetValue(SelectedTabNameProperty); }
            set { SetValue(SelectedTabNameProperty, value); }
        }

        public ICommand SelectedTabCommand
        {
            get { return (ICommand)GetValue(SelectedTabCommandProperty); }
            set { SetValue(SelectedTabCommandProperty, value); }
        }

        /// <summary>
        /// AddTabs reads this when it creates columns, so it affects column widths only if it is
        /// set before tabs are added.
        /// </summary>
        public bool AutoAdjust { get; set; }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Fix for: https://forums.xamarin.com/discussion/comment/153285
            if(width > -1 && width != previousWidth)
            {
                previousWidth = width;

                // With AutoAdjust the columns start as Auto; for example, three 80-wide tabs on a
                // 360 screen total 240 and get Star columns, which share the width equally.
                if (AutoAdjust)
                {
                    // Expand the Tabs if they all fit on the screen
                    if (TabsCanExpand())
                    {
                        foreach (var column in ColumnDefinitions)
                        {
                            column.Width = GridLength.Star;
                        }
                    }
                    else
                    {
                        // This is never set back to true, even if a later width would let the tabs
                        // fit.
                        fullWidthTabs = false;
                    }
                }

                // Select the selected tab again
                if (tabSettings != null)
                {
                    // The buttons now have real widths, so the indicator is placed again without
                    // animation.
                    await UpdateSelectedTab(SelectedTabName);

                    // Handle the TabGroupView being inside a ScrollView
                    foreach (var child in Children)
                    {
                        if (child is TabButtonView tab)
                        {
                            // Only the first tab whose Name matches is scrolled into view.
                            if (tab.Name == SelectedTabName)
                            {
                                await ScrollToTab(tab, false);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Before the first layout Width is -1 and nothing happens here, so the command does not
        /// run; OnSizeAllocated places the indicator later. After that, a new name moves the
        /// indicator over 200 ms and then passes the name to SelectedTabCommand.
        /// </summary>
        private static async void OnSelectedTabNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            TabGroupView tabGroup = (TabGroupView)bindable;

            // If the control has been rendered
            if (tabGroup.Width > -1)
            {
                string selectedTabName = (string)newValue;
                string previousSelectedTabName = (string)oldValue;

                // The old name lets that tab be set back to the default color; the command runs
                // only after the animation finishes.
                await tabGroup.UpdateSelectedTab(selectedTabName, previousSelectedTabName, true);

                tabGroup.SelectedTabCommand?.Execute(selectedTabName);
            }
        }

        /// <summary>
        /// Appends one column and one button per setting after any existing columns, so it serves
        /// both full rebuilds and single Add notifications. Caption is upper-cased, so a null
        /// Caption throws.
        /// </summary>
        private void AddTabs(ICollection tabSettings)
        {
            if (tabSettings != null && tabSettings.Count > 0)
            {
                // For example, with two tabs already present the next one goes into column 2.
                int column = ColumnDefinitions.Count;
                // Auto columns fit their button so TabsCanExpand can measure the tabs; Star
                // columns split the width equally.
                GridLength gridLength = AutoAdjust ? GridLength.Auto : GridLength.Star;

                foreach (TabSetting tabSetting in tabSettings)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = gridLength });

                    var newTab = new TabButtonView
                    {
                        Padding = new Thickness(tabPadding, 0),
                        Text = tabSetting.Caption.ToUpper(),
                        TextColor = defaultTabColor,
                        FontSize = 15,
                        Name = tabSetting.Name
                    };
                    newTab.Clicked += Tab_Clicked;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        newTab.FontFamily = "sans-serif-medium";
                    }
                    else
                    {
                        newTab.FontAttributes = FontAttributes.Bold;
                    }

                    Grid.SetColumn(newTab, column);
                    Grid.SetRow(newTab, 0);
                    Children.Add(newTab);

                    column++;
                }

                // Spans the indicator across every column so its TranslationX can move it under
                // any tab.
                Grid.SetColumnSpan(selectedIndicator, ColumnDefinitions.Count);
            }
        }

        /// <summary>
        /// Removes each button with its Clicked handler, puts the indicator back at the left and
        /// drops all columns, then rebuilds from tabSettings and restores the selection without
        /// animation.
        /// </summary>
        private async void ResetTabs()
        {
            // Remove the old Tabs
            if (Children.Count > 1)
            {
                // Iterates over a copy because Children changes inside the loop.
                foreach (var child in new List<View>(Children))
                {
                    if (child is TabButtonView tab)
                    {
                        tab.Clicked -= Tab_Clicked;
                        Children.Remove(tab);
                    }
                }
                selectedIndicator.TranslationX = 0;
                ColumnDefinitions.Clear();
            }

            // Add the new Tabs
            if (tabSettings != null)
            {
                AddTabs(tabSettings);

                // OnSizeAllocated repeats this once the new buttons have been laid out.
                await UpdateSelectedTab(SelectedTabName);
            }
        }

        /// <summary>
        /// Walks the buttons in child order, which is column order, and adds up the widths of the
        /// tabs before the selected one to get the indicator's offset. For example, widths 100, 120
        /// and 90 with the third one selected give translationX 220 and WidthRequest 90.
        /// </summary>
        private async Task UpdateSelectedTab(string selectedTabName, string previousSelectedTabName = null, bool animate = false)
        {
            // With no previous name there is nothing to recolor, so that step counts as done from
            // the start.
            bool previousSelectedTabTextColorUpdated = string.IsNullOrEmpty(previousSelectedTabName);
            bool selectedTabTextColorUpdated = false;
            double translationX = 0;

            foreach (var child in Children)
            {
                if (child is TabButtonView tab)
                {
                    // Update the tab text color
                    if (!previousSelectedTabTextColorUpdated && tab.Name == previousSelectedTabName)
                    {
                        tab.TextColor = defaultTabColor;
                        previousSelectedTabTextColorUpdated = true;
                    }

                    if (!selectedTabTextColorUpdated)
                    {
                        // Find the selected tab
                        if (tab.Name == selectedTabName)
                        {
                            // Update the selected indicator size
                            selectedIndicator.WidthRequest = tab.Width;

                            // Update the tab text color
                            tab.TextColor = selectedTabColor;

                            selectedTabTextColorUpdated = true;
                        }
                        else
                        {
                            // Increment translationX for the selected indicator
                            translationX += tab.Width;
                        }
                    }

                    // Later tabs do not affect the offset, so the loop ends once both tabs are
                    // handled.
                    if (previousSelectedTabTextColorUpdated && selectedTabTextColorUpdated)
                    {
                        break;
                    }
                }
            }

            // Update the selected indicator
            if (animate)
            {
                // Await here, so that this doesn't return until the selected indicator has been inserted into the tree.
                await selectedIndicator.TranslateTo(translationX, 0, 200);
            }
            else
            {
                selectedIndicator.TranslationX = translationX;
            }
        }

        /// <summary>
        /// Compares the total button width with the screen width, not with this control's width;
        /// the result is only meaningful after layout while the columns are Auto.
        /// </summary>
        private bool TabsCanExpand()
        {
            double totalWidth = 0;
            foreach (var child in Children)
            {
                if (child is TabButtonView tab)
                {
                    totalWidth += tab.Width;
                }
            }

            return totalWidth < CommonSettings.Screenwidth;
        }

        /// <summary>
        /// Only Add is handled; removed, replaced or moved items keep their buttons until
        /// TabSettings is assigned again.
        /// </summary>
        void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                AddTabs(e.NewItems);
            }
        }

        private async void Tab_Clicked(object sender, EventArgs e)
        {
            var tab = (TabButtonView)sender;

            // Update SelectedTabName, this prevents the tabs interfering with each other
            SelectedTabName = tab.Name;

            await ScrollToTab(tab, true);
        }

        /// <summary>
        /// Acts only when the direct parent is a ScrollView and the tabs did not fit. For example,
        /// with ScrollX 0 and width 360, a tab at X 300 with width 100 ends at 400, past 360, so
        /// the view scrolls until the tab's end lines up with its own end.
        /// </summary>
        private async Task ScrollToTab(TabButtonView tab, bool animate)
        {
            if (Parent is ScrollView scrollView)
            {
                if (!fullWidthTabs)
                {
                    // Scroll to the selected tab if the tabs can't all fit on the screen
                    double xStart = scrollView.ScrollX;               // The screen left edge's X coordinate
                    double xEnd = xStart + scrollView.Width;          // The screen right edge's X coordinate
                    double elementXStart = tab.X;                     // The Tab's left edge's X coordinate
                    double elementXEnd = elementXStart + tab.Width;   // The Tab's right edge's X coordinate

                    if (elementXStart < xStart || elementXEnd > xEnd)
                    {
                        await scrollView.ScrollToAsync(tab, ScrollToPosition.End, animate);
                    }
                }
            }
        }
    }
}
