/*
 * Hosts the box section and swaps one content slot, mainContent, to match the status of its
 * MyBoxViewModel. While the page is attached it listens for property changes and creation step
 * events. Active, closed and empty controls are each built once and kept. Wizard steps are cached
 * by step until the wizard restarts. Changes to ShowDialogMenu and ShowPaymentSuccessView add
 * overlays to contentGrid on first use and then toggle them. The payment step is built in code and
 * binds its entries one way to source into the shared CreateBoxViewModel from ViewModelLocator.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    /// <summary>
    /// Host page of the box. It shows the control of the current MyBoxViewModel.Status (active,
    /// closed, empty, or the creation wizard step by step), the options menu of the current
    /// content, and the payment success view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBoxView : ContentPageBase<MyBoxViewModel>
    {
        #region Fields

        /// <summary>
        /// Each status control is created the first time its status is shown and reused after that,
        /// so it is not rebuilt when the status switches back and forth.
        /// </summary>
        ActiveBoxControlView activeBoxView;
        ClosedBoxControlView closedBoxView;
        EmptyBoxControlView emptyBoxView;

        /// <summary>
        /// Creation steps already built; cleared each time the wizard starts again, since the
        /// creation view model is reset then.
        /// </summary>
        readonly Dictionary<BoxCreationStep, View> creationSteps = new Dictionary<BoxCreationStep, View>();

        /// <summary>
        /// menuBuiltFor records which kind of menu the current menu.Items were built for; null
        /// means none yet, so the first request always builds options.
        /// </summary>
        FloatingMenuView menu;
        BoxDialogMenu? menuBuiltFor;
        /// <summary>
        /// Null until the first change of ShowPaymentSuccessView arrives.
        /// </summary>
        BoxPaymentSuccessView paymentSuccessView;

        #endregion

        /// <summary>
        /// InitializeComponent loads the XAML that defines mainContent and contentGrid, which every
        /// content and overlay method here writes into.
        /// </summary>
        public MyBoxView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        #region Overrides

        protected override void OnAttached()
        {
            // Subscribed on attach and removed on detach; the content is synced on every attach
            // because the box may have changed while another page was on top.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Wizard steps are switched from this event; a Status change to Create only shows
            // whichever step is current.
            ViewModel.CreationStepChanged += ViewModel_CreationStepChanged;

            SetContent();
        }

        protected override void OnDetached()
        {
            // Both handlers are removed, so a detached page no longer swaps content or overlays;
            // the next attach subscribes them again once.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.CreationStepChanged -= ViewModel_CreationStepChanged;
        }

        #endregion

        #region Events

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MyBoxViewModel.Status):
                    // A new Create status means the wizard was reset, so its steps are rebuilt.
                    if (ViewModel.Status == MyBoxContentStatus.Create)
                    {
                        // The cache is cleared before SetContent runs, so the step shown next is
                        // built anew.
                        creationSteps.Clear();
                    }
                    SetContent();
                    break;
                // Both opening and closing the menu go through BuildDialogMenu, which reads
                // ShowDialogMenu itself.
                case nameof(MyBoxViewModel.ShowDialogMenu):
                    BuildDialogMenu();
                    break;
                // The same holds for the success view, showing and hiding alike.
                case nameof(MyBoxViewModel.ShowPaymentSuccessView):
                    ShowPaymentSuccessView();
                    break;
            }
        }

        private void ViewModel_CreationStepChanged(object sender, BoxCreationEventArgs e)
        {
            // The step from the event is shown directly; Status is not read here.
            SetCreationStep(e.CurrentStep);
        }

        #endregion

        #region Content

        private void SetContent()
        {
            // content stays null for any status not listed below, and that null clears
            // mainContent.
            View content = null;

            switch (ViewModel.Status)
            {
                case MyBoxContentStatus.Active:
                    // The ?? with an assignment builds the control on first use and returns the
                    // cached one after that.
                    content = activeBoxView ?? (activeBoxView = new ActiveBoxControlView());
                    break;
                case MyBoxContentStatus.Closed:
                    // The closed box control does not pick its own view model, so it gets it here.
                    content = closedBoxView ?? (closedBoxView = new ClosedBoxControlView { BindingContext = ViewModelLocator.Instance.ClosedBoxViewModel });
                    break;
                case MyBoxContentStatus.Empty:
                    content = emptyBoxView ?? (emptyBoxView = new EmptyBoxControlView());
                    break;
                case MyBoxContentStatus.Create:
                    // Create returns early because SetCreationStep sets mainContent itself.
                    SetCreationStep(ViewModelLocator.Instance.CreateBoxViewModel.CurrentStep);
                    return;
            }

            // Unknown status (nothing loaded yet) keeps the page empty under the loader.
            mainContent.Content = content;
        }

        private void SetCreationStep(BoxCreationStep step)
        {
            // A cached step view is reused, so its controls keep what was entered until
            // creationSteps is cleared.
            if (!creationSteps.TryGetValue(step, out var stepView))
            {
                switch (step)
                {
                    case BoxCreationStep.Collections:
                        stepView = new CreateBoxCollectionsControlView();
                        break;
                    case BoxCreationStep.Address:
                        stepView = new CreateBoxAddressControlView();
                        break;
                    case BoxCreationStep.Shipping:
                        stepView = new CreateBoxShippingControlView();
                        break;
                    case BoxCreationStep.Payment:
                        stepView = CreatePaymentStep();
                        break;
                    default:
                        // Landing and any step not listed above fall here; this is the only view
                        // in the switch that gets its binding context set explicitly.
                        stepView = new CreateBoxLandingControlView { BindingContext = ViewModelLocator.Instance.CreateBoxViewModel };
                        break;
                }

                creationSteps[step] = stepView;
            }

            mainContent.Content = stepView;
        }

        /// <summary>
        /// Last creation step: the card form, bound one way to source to the creation view model,
        /// with the same per-field validation as the payment change screen.
        /// </summary>
        private View CreatePaymentStep()
        {
            // Every field binds to this one shared instance, the same one whose NextStepCommand
            // runs the footer button.
            var createBoxViewModel = ViewModelLocator.Instance.CreateBoxViewModel;

            var form = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(16, 0, 16, 16)
            };

            var title = new Label
            {
                TextColor = (Color)Application.Current.Resources["Title"],
                Text = Strings.Strings.InsertCardInfo,
                FontSize = 28,
                Margin = new Thickness(0, 16, 0, 22)
            };
            // Android uses the sans-serif-medium family; every other platform gets bold attributes
            // instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontFamily = "sans-serif-medium";
            }
            else
            {
                title.FontAttributes = FontAttributes.Bold;
            }
            form.Children.Add(title);

            var cardName = AddCardField(form, createBoxViewModel, Strings.Strings.Name, Strings.Strings.CardNamePlaceholder, Keyboard.Create(KeyboardFlags.CapitalizeWord), nameof(CreateBoxViewModel.CardName), nameof(CreateBoxViewModel.CardNameError));
            // Each field is validated when it loses focus, and each passes false to its validate
            // method.
            cardName.Unfocused += (sender, e) => createBoxViewModel.ValidateCardName(false);

            var cardNumber = AddCardField(form, createBoxViewModel, Strings.Strings.CardNumber, Strings.Strings.CardNumberPlaceholder, Keyboard.Numeric, nameof(CreateBoxViewModel.CardNumber), nameof(CreateBoxViewModel.CardNumberError));
            cardNumber.Behaviors.Add(new Behaviors.CardNumberBehavior());
            cardNumber.Unfocused += (sender, e) => createBoxViewModel.ValidateCardNumber(false);

            var cardExpiry = AddCardField(form, createBoxViewModel, Strings.Strings.ExpiryDate, Strings.Strings.ExpiryDatePlaceholder, Keyboard.Numeric, nameof(CreateBoxViewModel.CardExpiry), nameof(CreateBoxViewModel.CardExpiryError));
            cardExpiry.Behaviors.Add(new Behaviors.ExpirationDateBehavior());
            cardExpiry.Unfocused += (sender, e) => createBoxViewModel.ValidateCardExpiry(false);

            var cardCvc = AddCardField(form, createBoxViewModel, Strings.Strings.CardCvc, Strings.Strings.CvcPlaceholder, Keyboard.Numeric, nameof(CreateBoxViewModel.CardCvc), nameof(CreateBoxViewModel.CardCvcError));
            // The CVC field gets a mask behavior with OnlyNumbers set, in place of the formatting
            // behaviors used on the number and expiry fields.
            cardCvc.Behaviors.Add(new Behaviors.MaskedBehavior { Mask = "XXX", OnlyNumbers = true });
            cardCvc.Unfocused += (sender, e) => createBoxViewModel.ValidateCardCvc(false);

            // The -20 top margin pulls this hint up into the 26-unit bottom margin of the CVC
            // error label above it, the same offset each error label uses under its entry.
            form.Children.Add(new Label
            {
                Text = Strings.Strings.CvcDescription,
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                FontSize = 12
            });

            var soothing = new Label
            {
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // PaymentSoothing is read one way from the view model, so the text follows it while
            // the step is on screen.
            soothing.SetBinding(Label.TextProperty, new Binding(nameof(CreateBoxViewModel.PaymentSoothing), source: createBoxViewModel));
            form.Children.Add(soothing);

            var terms = new Label
            {
                Text = Strings.Strings.TermsOfUse,
                TextColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                FontSize = 14,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = createBoxViewModel.OpenTermsOfServiceCommand }
                }
            };
            form.Children.Add(terms);

            // The footer holds a divider line at the top, the step caption on the left and the
            // Next button on the right.
            var footer = new AbsoluteLayout();
            footer.Children.Add(new BoxView { BackgroundColor = (Color)Application.Current.Resources["BoxDividerDark"] },
                new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.WidthProportional);
            // A height of -1 is AbsoluteLayout's auto size, and the proportional Y of 0.5 centres
            // the caption vertically.
            footer.Children.Add(new Label
            {
                Margin = new Thickness(16, 0, 0, 0),
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                Text = Strings.Strings.BoxCreationStep4
            }, new Rectangle(0, 0.5, 1, -1), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            var nextButton = new Button
            {
                Margin = new Thickness(0, 0, 16, 0),
                Text = Strings.Strings.Next,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["HighlightRed"],
                Padding = new Thickness(20, 0),
                Command = createBoxViewModel.NextStepCommand
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                nextButton.FontFamily = "sans-serif-medium";
            }
            else
            {
                nextButton.FontAttributes = FontAttributes.Bold;
            }
            // Position (1, 0.5) is proportional, so the button sits at the right edge and is
            // vertically centred; width -1 sizes it to its content, and its height is fixed at 50.
            footer.Children.Add(nextButton, new Rectangle(1, 0.5, -1, 50), AbsoluteLayoutFlags.PositionProportional);

            // Same frame as the other creation steps: the form scrolls above a fixed footer.
            var step = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 82 },
                    new RowDefinition { Height = createBoxViewModel.BottomSafeSpace }
                }
            };
            // The third row's height, BottomSafeSpace, is read once here, so a later change to
            // that value does not resize this cached step.
            step.Children.Add(new ScrollView { Content = form }, 0, 0);
            step.Children.Add(footer, 0, 1);

            return step;
        }

        /// <summary>
        /// Adds caption, entry and error label for one card field and returns the entry.
        /// </summary>
        private Entry AddCardField(StackLayout form, CreateBoxViewModel source, string caption, string placeholder, Keyboard keyboard, string valuePath, string errorPath)
        {
            var captionLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Text = caption,
                FontSize = 14
            };
            // Only iOS gets a 6-unit gap under the caption.
            if (Device.RuntimePlatform == Device.iOS)
            {
                captionLabel.Margin = new Thickness(0, 0, 0, 6);
            }
            form.Children.Add(captionLabel);

            var entry = new Entry
            {
                Keyboard = keyboard,
                Margin = new Thickness(0, 0, 0, 26),
                Placeholder = placeholder,
                TextColor = (Color)Application.Current.Resources["DefaultText"]
            };
            entry.Effects.Add(new EntryFormEffect());
            // OneWayToSource means the entry writes into the view model but never reads from it,
            // so a value set in the view model does not appear in the entry.
            entry.SetBinding(Entry.TextProperty, new Binding(valuePath, BindingMode.OneWayToSource) { Source = source });
            form.Children.Add(entry);

            var error = new Label
            {
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["ValidationError"],
                FontSize = 14
            };
            error.SetBinding(Label.TextProperty, new Binding(errorPath, BindingMode.OneWay) { Source = source });
            // The same error path also drives IsVisible through a converter, so the label's
            // visibility follows its message.
            error.SetBinding(Label.IsVisibleProperty, new Binding(errorPath, BindingMode.OneWay, new Converters.NullStringEmptyToBooleanConverter()) { Source = source });
            form.Children.Add(error);

            return entry;
        }

        #endregion

        #region Overlays

        /// <summary>
        /// The menu is built once and its options are rebuilt only when another kind of menu is
        /// asked for; its selection goes to the current content's OptionSelectedCommand.
        /// </summary>
        private void BuildDialogMenu()
        {
            // The menu is created on the first ShowDialogMenu change, whether that change opens or
            // closes it.
            if (menu == null)
            {
                menu = new FloatingMenuView();

                // Placed from row 0 across both rows so the overlay also covers the nav bar.
                Grid.SetRow(menu, 0);
                Grid.SetRowSpan(menu, 2);
                contentGrid.Children.Add(menu);
            }

            if (ViewModel.ShowDialogMenu)
            {
                // For example, opening the BoxItem menu twice builds its options once; switching
                // to BoxSetup rebuilds them, and going back to BoxItem rebuilds again, since only
                // the last kind is remembered.
                if (menuBuiltFor != ViewModel.MenuToShow)
                {
                    menu.Items = CreateMenuOptions(ViewModel.MenuToShow);
                    menuBuiltFor = ViewModel.MenuToShow;
                }

                // The command is reassigned on every opening, because the content view model can
                // change between openings; a null content view model leaves the menu with no
                // command.
                menu.SelectedOptionCommand = ViewModel.ContentViewModel?.OptionSelectedCommand;
            }

            // Closing only toggles ShowMenu; the items and command stay for the next opening.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }

        /// <summary>
        /// Option names are the ones the box view models compare in their OptionSelectedCommand.
        /// </summary>
        private List<MenuOption> CreateMenuOptions(BoxDialogMenu menuToShow)
        {
            var options = new List<MenuOption>();

            switch (menuToShow)
            {
                case BoxDialogMenu.BoxItem:
                    options.Add(new MenuOption { Name = BoxViewModelBase.REMOVE_COMIC_MENU_OPTION, Icon = "mopt_delete.png", Caption = Strings.Strings.RemoveComic });
                    break;
                case BoxDialogMenu.BoxSetup:
                    options.Add(new MenuOption { Name = BoxViewModelBase.FAQ_MENU_OPTION, Icon = "mopt_help.png", Caption = Strings.Strings.FrequentAskedQuestions });
                    options.Add(new MenuOption { Name = BoxViewModelBase.CONTACT_MENU_OPTION, Icon = "contact.png", Caption = Strings.Strings.Contact });
                    options.Add(new MenuOption { Name = BoxViewModelBase.TOS_MENU_OPTION, Icon = "legal_terms.png", Caption = Strings.Strings.TermsOfUse });
                    break;
                // Any other menu kind gets the add-collections and manage-box options.
                default:
                    options.Add(new MenuOption { Name = BoxViewModelBase.ADD_COLLECTIONS_MENU_OPTION, Icon = "mopt_add.png", Caption = Strings.Strings.YouAddCollections });
                    options.Add(new MenuOption { Name = BoxViewModelBase.MANAGE_BOX_MENU_OPTION, Icon = "box_l.png", Caption = Strings.Strings.ManageYourBox });
                    break;
            }

            return options;
        }

        /// <summary>
        /// Built once and added above everything else; it fades in when shown and is hidden when
        /// the view model closes it.
        /// </summary>
        private async void ShowPaymentSuccessView()
        {
            // Created on first use, as the menu is.
            if (paymentSuccessView == null)
            {
                // It starts transparent and hidden, so the first show fades in from nothing.
                paymentSuccessView = new BoxPaymentSuccessView
                {
                    DoneCommand = ViewModel.ClosePaymentSuccessViewCommand,
                    Opacity = 0,
                    IsVisible = false
                };
                Grid.SetRow(paymentSuccessView, 0);
                Grid.SetRowSpan(paymentSuccessView, 2);
                contentGrid.Children.Add(paymentSuccessView);
            }

            if (ViewModel.ShowPaymentSuccessView)
            {
                // The view is made visible before the fade in so the fade can be seen; on hide the
                // order is reversed, so it disappears only after fading out.
                paymentSuccessView.IsVisible = true;
                await paymentSuccessView.FadeTo(1, 150);
            }
            else
            {
                await paymentSuccessView.FadeTo(0, 150);
                paymentSuccessView.IsVisible = false;
            }
        }

        #endregion
    }
}
