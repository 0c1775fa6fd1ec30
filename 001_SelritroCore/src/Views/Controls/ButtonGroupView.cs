/*
 * Lays out a vertical list of full-width buttons from an observable collection of ButtonSetting
 * items, each button with a trailing arrow and separated by 1-unit divider rows. Tapping a button
 * executes SelectedButtonCommand with that item's Name as the parameter. The tap is routed through
 * an internal Command<string> that is built when SelectedButtonCommand is set. Replacing Buttons
 * rebuilds the grid from scratch, while Add notifications append rows after the existing ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ButtonGroupView : Grid
    {
        public static readonly BindableProperty SelectedButtonCommandProperty =
            BindableProperty.Create("SelectedButtonCommand", typeof(ICommand), typeof(ButtonGroupView), null, BindingMode.OneWay, null, OnSelectedButtonCommandChanged);

        const int BUTTON_HEIGHT = 50;

        /// <summary>
        /// This stays null until SelectedButtonCommand is first set; buttons created before then
        /// get a null Command and are patched by OnSelectedButtonCommandChanged.
        /// </summary>
        Command<string> buttonCommand;
        ObservableCollection<ButtonSetting> buttons;

        public ButtonGroupView()
        {
            RowSpacing = 0;
            buttons = new ObservableCollection<ButtonSetting>();
            buttons.CollectionChanged += Buttons_CollectionChanged;
        }

        public ObservableCollection<ButtonSetting> Buttons
        {
            get => buttons;
            // Moves the change subscription from the old collection to the new one, then rebuilds;
            // assigning null clears the grid and leaves it empty.
            set
            {
                if (buttons != null)
                {
                    buttons.CollectionChanged -= Buttons_CollectionChanged;
                }

                buttons = value;

                if (buttons != null)
                {
                    buttons.CollectionChanged += Buttons_CollectionChanged;
                }

                ResetButtons(buttons);
            }
        }

        public ICommand SelectedButtonCommand
        {
            get => (ICommand)GetValue(SelectedButtonCommandProperty);
            set => SetValue(SelectedButtonCommandProperty, value);
        }

        static void OnSelectedButtonCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ButtonGroupView control)
            {
                // Wraps the bindable command so buttons call the current SelectedButtonCommand,
                // then rewires each existing Button child; dividers and arrows are skipped by the
                // type test.
                control.buttonCommand = new Command<string>((buttonName) => { control.SelectedButtonCommand?.Execute(buttonName); });

                if (control.Children.Count > 0)
                {
                    foreach (var view in control.Children)
                    {
                        if (view is Button button)
                        {
                            button.Command = control.buttonCommand;
                        }
                    }
                }
            }
        }

        void Buttons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add notifications are handled; removals, replacements and resets do not change
            // the grid.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                AddButtons(e.NewItems);
            }
        }

        private void ResetButtons(ICollection buttons)
        {
            Children.Clear();
            RowDefinitions.Clear();
            AddButtons(buttons);
        }

        private void AddButtons(ICollection buttons)
        {
            if (buttons != null && buttons.Count > 0)
            {
                // Continuing from the current row count lets appended buttons follow the existing
                // rows. For example, two buttons on an empty grid give row 0 divider, row 1
                // button, row 2 divider, row 3 button, row 4 divider.
                var indexRow = RowDefinitions.Count;

                foreach (ButtonSetting button in buttons)
                {
                    if (indexRow == 0) // Add initial divider
                    {
                        RowDefinitions.Add(new RowDefinition { Height = 1 });
                        var divider = CreateDivider();
                        SetRow(divider, indexRow);
                        Children.Add(divider);
                        indexRow++;
                    }

                    RowDefinitions.Add(new RowDefinition { Height = BUTTON_HEIGHT });
                    var view = CreateButton(button);
                    SetRow(view, indexRow);

                    // The arrow shares the button's row and is InputTransparent, so taps on it
                    // still reach the button underneath.
                    var arrow = CreateArrowImage();
                    SetRow(arrow, indexRow);

                    indexRow++;

                    RowDefinitions.Add(new RowDefinition { Height = 1 });
                    var divider2 = CreateDivider();
                    SetRow(divider2, indexRow);

                    // Because it is added after the button, the arrow is drawn on top of it.
                    Children.Add(view);
                    Children.Add(divider2);
                    Children.Add(arrow);

                    indexRow++;
                }
            }
        }

        /// <summary>
        /// CommandParameter carries the item's Name, which buttonCommand passes on to
        /// SelectedButtonCommand.
        /// </summary>
        private Button CreateButton(ButtonSetting button)
        {
            var view = new Button
            {
                ImageSource = button.Icon,
                Text = button.Text,
                BackgroundColor = Color.White,
                Command = buttonCommand,
                CommandParameter = button.Name,
                Padding = new Thickness(16, 0),
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DefaultText"],
                FontSize = 15
            };

            view.Effects.Add(new ButtonContentEffect() { Spacing = 20, ContentAlignment = LayoutAlignment.Start, AllCaps = false });

            return view;
        }

        private Image CreateArrowImage()
        {
            return new Image
            {
                Source = "forwardArrow.png",
                Margin = new Thickness(0, 0, 18, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
        }

        private BoxView CreateDivider()
        {
            return new BoxView() { HeightRequest = 1, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Separator"] };
        }
    }
}
