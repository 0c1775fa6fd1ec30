/*
 * Builds a bottom-anchored single-choice menu over a tinted backdrop. Row 0 holds the title, and
 * each option in Options becomes a button on its own row. Setting ShowView animates the menu in or
 * out. SelectedOption drives which button shows the "on" image. Clicking an option updates
 * SelectedOption first and then runs ChangeSelectionCommand with the option's index; tapping the
 * backdrop runs the command with -1. Title and Options are plain properties, so the rows are
 * rebuilt only when a new list is assigned, not when the existing list is changed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SingleSelectionView : ContentView
    {
        private const string SELECTED_IMG = "select_on_m.png";
        private const string NOT_SELECTED_IMG = "select_off_m.png";
        /// <summary>
        /// Used both for button heights and for grid row heights.
        /// </summary>
        private const int ROW_HEIGHT = 56;

        private readonly Grid menu;
        private readonly Label menuTitle;
        private List<string> options;
        /// <summary>
        /// Kept in option order, so a button's position in this list equals its option index and
        /// the SelectedOption value.
        /// </summary>
        private readonly List<Button> optionButtons;
        private string title;

        public static readonly BindableProperty ShowViewProperty = BindableProperty.Create(propertyName: nameof(ShowView), returnType: typeof(bool), declaringType: typeof(SingleSelectionView), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnShowViewPropertyChanged);
        public bool ShowView
        {
            get => (bool)GetValue(ShowViewProperty);
            set => SetValue(ShowViewProperty, value);
        }

        /// <summary>
        /// Defaults to 0, so the first option is drawn as selected unless another index has been
        /// set.
        /// </summary>
        public static readonly BindableProperty SelectedOptionProperty = BindableProperty.Create(propertyName: nameof(SelectedOption), returnType: typeof(int), declaringType: typeof(SingleSelectionView), defaultValue: 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedOptionChanged);
        public int SelectedOption
        {
            get => (int)GetValue(SelectedOptionProperty);
            set => SetValue(SelectedOptionProperty, value);
        }

        /// <summary>
        /// Receives an option index from a button click, or -1 from a backdrop tap.
        /// </summary>
        public static readonly BindableProperty ChangeSelectionCommandProperty = BindableProperty.Create(propertyName: nameof(ChangeSelectionCommand), returnType: typeof(ICommand), declaringType: typeof(SingleSelectionView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public ICommand ChangeSelectionCommand
        {
            get => (ICommand)GetValue(ChangeSelectionCommandProperty);
            set => SetValue(ChangeSelectionCommandProperty, value);
        }

        /// <summary>
        /// Not bindable; it writes straight to the title label.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                title = value;
                menuTitle.Text = title;
            }
        }

        /// <summary>
        /// Assigning a list rebuilds every option row, so it must be non-null because SetOptions
        /// reads Count.
        /// </summary>
        public List<string> Options
        {
            get => options;
            set
            {
                options = value;
                SetOptions();
            }
        }

        /// <summary>
        /// Updates only the two affected buttons. The Count checks skip indexes with no button yet,
        /// such as a selection made before Options is assigned. For example, going from 0 to 2 with
        /// three buttons turns button 0 off and button 2 on.
        /// </summary>
        private static void OnSelectedOptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var oldSelected = (int)oldValue;
            var newSelected = (int)newValue;
            var thisSingleSelection = (SingleSelectionView)bindable;
            if (thisSingleSelection.optionButtons.Count > oldSelected) thisSingleSelection.optionButtons[oldSelected].ImageSource = NOT_SELECTED_IMG;
            if (thisSingleSelection.optionButtons.Count > newSelected) thisSingleSelection.optionButtons[newSelected].ImageSource = SELECTED_IMG;
        }

        /// <summary>
        /// Xamarin.Forms calls this only when the stored value actually changes.
        /// </summary>
        private static void OnShowViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var thisSingleSelection = (SingleSelectionView)bindable;
            if (thisSingleSelection.ShowView) thisSingleSelection.Show();
            else thisSingleSelection.Hide();
        }

        /// <summary>
        /// The view starts at opacity 0, and the menu sits at the bottom because of VerticalOptions
        /// End.
        /// </summary>
        public SingleSelectionView()
        {
            optionButtons = new List<Button>();

            menu = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                Padding = new Thickness(0, 0, 0, 16),
                VerticalOptions = LayoutOptions.End,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = ROW_HEIGHT }
                }
            };

            menuTitle = new Label
            {
                TextColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Title"],
                FontSize = 18,
                Margin = new Thickness(20, 0),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The Android medium font gives the title its weight there; other platforms use bold
            // attributes instead.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android") menuTitle.FontFamily = "sans-serif-medium";
            else menuTitle.FontAttributes = FontAttributes.Bold;
            Grid.SetRow(menuTitle, 0);
            menu.Children.Add(menuTitle);

            Opacity = 0;
            BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DialogMenuBackground"];
            // This tap belongs to the backdrop view; the option buttons handle their own clicks.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ChangeSelectionCommand?.Execute(-1);
                })
            });
            Content = menu;
        }

        /// <summary>
        /// Option i is placed on grid row i + 1, under the title. For example, three options
        /// produce rows 0 to 3, with buttons on rows 1, 2 and 3.
        /// </summary>
        private void SetOptions()
        {
            ClearOptions();

            for (var i = 0; i < Options.Count; i++)
            {
                menu.RowDefinitions.Add(new RowDefinition { Height = ROW_HEIGHT });
                var OptionButton = new Button()
                {
                    HeightRequest = ROW_HEIGHT,
                    FontSize = 18,
                    Text = Options[i],
                    TextColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DefaultTextAlt"],
                    Padding = new Thickness(20, 0),
                    ImageSource = SelectedOption == i ? SELECTED_IMG : NOT_SELECTED_IMG,
                    Effects =
                    {
                        new ButtonContentEffect
                        {
                            Spacing = 16,
                            ContentAlignment = LayoutAlignment.Start,
                            AllCaps = false
                        }
                    }
                };
                OptionButton.Clicked += Option_Clicked;
                // The offset leaves row 0 for the title.
                Grid.SetRow(OptionButton, i + 1);
                optionButtons.Add(OptionButton);
                menu.Children.Add(OptionButton);
            }
        }

        /// <summary>
        /// Unhooks and removes the old buttons, then resets the grid to only the title row. That
        /// row is 50 units high (ROW_HEIGHT - 6), while the constructor sets it to 56.
        /// </summary>
        private void ClearOptions()
        {
            foreach (var optionButton in optionButtons)
            {
                optionButton.Clicked -= Option_Clicked;
                menu.Children.Remove(optionButton);
            }
            optionButtons.Clear();
            menu.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = ROW_HEIGHT - 6 }
            };
        }

        /// <summary>
        /// Steps run one after another, 100 ms each: the menu first drops by its own height, the
        /// view becomes visible, the backdrop fades in, and the menu slides back up into place.
        /// </summary>
        private async void Show()
        {
            await menu.TranslateTo(0, menu.Height, 100);
            IsVisible = true;
            await this.FadeTo(1, 100);
            await menu.TranslateTo(0, 0, 100);
        }

        /// <summary>
        /// Reverses Show: the menu slides down, the backdrop fades out, and only then is the view
        /// hidden, so the animations remain visible.
        /// </summary>
        private async void Hide()
        {
            await menu.TranslateTo(0, menu.Height, 100);
            await this.FadeTo(0, 100);
            IsVisible = false;
        }

        /// <summary>
        /// Setting SelectedOption first runs OnSelectedOptionChanged, so the images are already
        /// updated when the command executes. Clicking the option that is already selected triggers
        /// no change callback.
        /// </summary>
        private void Option_Clicked(object sender, EventArgs e)
        {
            var optionIndex = optionButtons.IndexOf((Button)sender);
            SelectedOption = optionIndex;
            ChangeSelectionCommand?.Execute(optionIndex);
        }
    }
}
