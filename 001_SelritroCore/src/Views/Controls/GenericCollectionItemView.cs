/*
 * A tile view for one collection item that shows its cover, an issue number badge, and optionally
 * a title, a rating and an owned toggle, all placed inside an AbsoluteLayout. It can be built in
 * code through the full constructor, or declared in XAML where the ItemSource property or the
 * binding context supplies the item. Either way InitializeControl does the work: it builds the
 * child views once through InflateView, then fills them from the current item. In XAML use the
 * cover image is loaded after a configurable delay on a background task, and a new binding context
 * cancels that pending load. CalculateHeight gives the tile height for a width so that containers
 * can size cells ahead of time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
	public class GenericCollectionItemView : AbsoluteLayout
	{
		/// <summary>
		/// The item currently shown. The tap handlers read it when they fire, so they act on the
		/// latest item even after the view is reused.
		/// </summary>
		private CollectionItem item;
		/// <summary>
		/// Created anew for each delayed cover load. OnBindingContextChanged cancels it so that a
		/// late image from an earlier item never lands on a reused tile.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// The cover doubles as the marker of inflation: while it is null the child views have not
		/// been built yet.
		/// </summary>
		private Image cover;
		private Label issueNumberLabel;
		private Label titleLabel;
		private Label ratingLabel;
		private Image ratingStar;
		private BoxView ihaveItBorder;
		private BoxView ihaveItFill;
		private Image checkImage;

        /// <summary>
        /// True for views created by the parameterless constructor, which XAML uses. Only those can
        /// have their cover load delayed.
        /// </summary>
        private readonly bool delayCoverLoad = true;

		#region ctor

        /// <summary>
        /// Used by XAML. Nothing is built here; the views are inflated on the first non-null
        /// ItemSource.
        /// </summary>
        public GenericCollectionItemView()
        {
        }
        
        public GenericCollectionItemView(CollectionItem item, CollectionItemViewType viewType, ICommand tapCommand, ICommand iOwnedTapCommand, double itemWidth, bool showIHaveItButton, bool showTitle, bool showRate, bool showIssues)
		{
            // Not inflated from xaml.
            delayCoverLoad = false;
            this.ItemTapCommand = tapCommand;
            this.IOwnedTapCommand = iOwnedTapCommand;
            this.ShowIssues = showIssues;

            // The commands and ShowIssues are stored as bindable properties first, because the tap
            // handlers read ItemTapCommand and IOwnedTapCommand when a tap happens.
            InitializeControl(item, viewType, tapCommand, iOwnedTapCommand, itemWidth, showIHaveItButton, showTitle, showRate, showIssues);
        }

		#endregion

		#region Dependency Members

		/// <summary>
		/// Changing this property is what triggers the reinitialization path in XAML use, through
		/// OnItemsSourceChanged.
		/// </summary>
		public static readonly BindableProperty ItemSourceProperty =
			BindableProperty.Create(propertyName: "ItemSource",
									returnType: typeof(CollectionItem),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: null,
									propertyChanged: OnItemsSourceChanged);

		public static readonly BindableProperty ItemTapCommandProperty =
			BindableProperty.Create(propertyName: "ItemTapCommand",
									returnType: typeof(ICommand),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: null);

        public static readonly BindableProperty IOwnedTapCommandProperty =
            BindableProperty.Create(propertyName: "IOwnedTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(GenericCollectionItemView),
                                    defaultValue: null);

        /// <summary>
        /// When this stays at 0, OnItemsSourceChanged falls back to the view's WidthRequest for the
        /// layout width.
        /// </summary>
        public static readonly BindableProperty ItemWidthRequestProperty =
			BindableProperty.Create(propertyName: "ItemWidthRequest",
									returnType: typeof(double),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: 0.0);

		public static readonly BindableProperty ShowIHaveItButtonProperty =
			BindableProperty.Create(propertyName: "ShowIHaveItButton",
									returnType: typeof(bool),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: false);

		public static readonly BindableProperty ShowTitleProperty =
			BindableProperty.Create(propertyName: "ShowTitle",
									returnType: typeof(bool),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: false);

		public static readonly BindableProperty ShowRateProperty =
			BindableProperty.Create(propertyName: "ShowRate",
									returnType: typeof(bool),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: false);

		/// <summary>
		/// Defaults to true, so in XAML the collection badge appears unless it is switched off.
		/// </summary>
		public static readonly BindableProperty ShowIssuesProperty =
			BindableProperty.Create(propertyName: "ShowIssues",
									returnType: typeof(bool),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: true);

		/// <summary>
		/// Chooses which overlays InflateView builds and which height formula CalculateHeight uses.
		/// It defaults to Comic.
		/// </summary>
		public static readonly BindableProperty ViewTypeProperty =
			BindableProperty.Create(propertyName: "ViewType",
									returnType: typeof(CollectionItemViewType),
									declaringType: typeof(GenericCollectionItemView),
									defaultValue: CollectionItemViewType.Comic);

		/// <summary>
		/// Comic can add a title, a rating and an owned toggle below the cover. ComicLite adds a
		/// full-width owned strip. Collection puts a darkened issue strip over the bottom of the
		/// cover. Gallery adds no overlays when the item itself is a gallery.
		/// </summary>
		public enum CollectionItemViewType { Collection, Comic, Gallery, ComicLite };

		#endregion

		public CollectionItem ItemSource
        {
			get
            {
				return (CollectionItem)GetValue(ItemSourceProperty);
			}

			set
            {
				SetValue(ItemSourceProperty, value);
			}
		}

		public ICommand ItemTapCommand
        {
			get
            {
				return (ICommand)GetValue(ItemTapCommandProperty);
			}

			set
            {
				SetValue(ItemTapCommandProperty, value);
			}
		}

        public ICommand IOwnedTapCommand
        {
            get
            {
                return (ICommand)GetValue(IOwnedTapCommandProperty);
            }

            set
            {
                SetValue(IOwnedTapCommandProperty, value);
            }
        }

        public double ItemWidthRequest
        {
			get
            {
				return (double)GetValue(ItemWidthRequestProperty);
			}

			set
            {
				SetValue(ItemWidthRequestProperty, value);
			}
		}

		public bool ShowIHaveItButton
        {
			get
            {
				return (bool)GetValue(ShowIHaveItButtonProperty);
			}

			set
            {
				SetValue(ShowIHaveItButtonProperty, value);
			}
		}

		public bool ShowTitle
        {
			get
            {
				return (bool)GetValue(ShowTitleProperty);
			}

			set
            {
				SetValue(ShowTitleProperty, value);
			}
		}

		public bool ShowRate
        {
			get
            {
				return (bool)GetValue(ShowRateProperty);
			}
	
			set
            {
				SetValue(ShowRateProperty, value);
			}
		}

		public bool ShowIssues
        {
			get
            {
				return (bool)GetValue(ShowIssuesProperty);
			}

			set
            {
				SetValue(ShowIssuesProperty, value);
			}
		}

		public CollectionItemViewType ViewType
        {
			get
            {
				return (CollectionItemViewType)GetValue(ViewTypeProperty);
			}

			set
            {
				SetValue(ViewTypeProperty, value);
			}
		}

		/// <summary>
		/// The pending delayed cover load is cancelled only when the new context is a
		/// CollectionItem. ItemSource is still assigned when it is not, so it can become null.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			CollectionItem item = BindingContext as CollectionItem;

			if (item != null)
			{
				cancellationTokenSource?.Cancel(true);
			}

			ItemSource = item;
		}

		/// <summary>
		/// Runs only for a non-null value that is a different reference from the old one. Setting
		/// null leaves the old content in place, and re-setting the same item does not refresh the
		/// views.
		/// </summary>
		static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
            if (bindable != null)
            {
                GenericCollectionItemView control = (GenericCollectionItemView)bindable;

                if (newValue != null && newValue != oldValue)
                {
                    CollectionItem item = (CollectionItem)newValue;
                    // The settings are read from the bindable properties at this moment, so they
                    // must be set before ItemSource to affect the first inflation.
                    control.InitializeControl(item, control.ViewType, control.ItemTapCommand, control.IOwnedTapCommand, control.ItemWidthRequest > 0 ? control.ItemWidthRequest : control.WidthRequest, control.ShowIHaveItButton, control.ShowTitle, control.ShowRate, control.ShowIssues);
                }
            }
		}

		#region Logic
        
        /// <summary>
        /// Assumes item is not null. The layout is built only on the first call, so later calls
        /// with a different viewType or different flags reuse the existing child views. This method
        /// is async void, so a caller cannot await the cover load.
        /// </summary>
        public async void InitializeControl(CollectionItem item, CollectionItemViewType viewType, ICommand tapCommand, ICommand iOwnedTapCommand, double itemWidth, bool showIHaveItButton, bool showTitle, bool showRate, bool showIssues)
        {
            // Inflated from xaml, we need to setup views.
            if (cover == null)
            {
                // InflateView uses the arguments of this first call only. Which overlays exist
                // from then on depends on them.
                this.InflateView(item, viewType, itemWidth, showIHaveItButton, showTitle, showRate, showIssues);
            }

            this.item = item;

            if (issueNumberLabel != null)
            {
                if (item.IssueNumber != null)
                {
                    issueNumberLabel.Text = item.IssueNumber.ToUpper();
                    // Inside this branch the label is already known to be non-null, so this check
                    // always passes.
                    if (issueNumberLabel != null)
                    {
                        issueNumberLabel.IsVisible = true;
                    }
                }
                else if (issueNumberLabel != null)
                {
                    issueNumberLabel.IsVisible = false;
                }
            }

            if (titleLabel != null)
            {
                titleLabel.Text = item.Title;
            }

			// The rating label and the star are created together in InflateView, so the star can
			// be used here without a null check.
			if (ratingLabel != null)
            {
				// Averages below 1, including 0 for unrated items, hide both the number and the
				// star.
				if (item.RateAverage >= 1)
                {
					ratingLabel.Text = item.RateAverage.ToString();
					if (!ratingStar.IsVisible)
                    {
						ratingStar.IsVisible = true;
					}
				}
                else
                {
					ratingLabel.Text = string.Empty;
					if (ratingStar.IsVisible)
                    {
						ratingStar.IsVisible = false;
					}
				}
			}

			// The owned toggle parts are created together with checkImage, so SetOwned and
			// SetOwnedVisibility can use all three. The toggle is hidden for unpublished items.
			if (checkImage != null)
            {
				SetOwned(item.Owned);
				SetOwnedVisibility(item.IsPublished);
			}

			// Cleared first so a reused tile never shows the previous item's cover while the new
			// one is pending, or when the new item has no image.
			cover.Source = null;

			if (!string.IsNullOrEmpty(item.Image))
            {
				// A CommonSettings.ImageLoadDelay of 0 turns the delay off even for views declared
				// in XAML.
				if (!this.delayCoverLoad || CommonSettings.ImageLoadDelay == 0)
                {
					// We set the image immediatelly.
					cover.Source = CompleteImageUrl();
				}
                else
                {
					// We wait a while before the image is set.
					try
                    {
						// The source is replaced without cancelling the previous one here. Earlier
						// loads are stopped only by OnBindingContextChanged.
						cancellationTokenSource = new CancellationTokenSource();
						CancellationToken ct = cancellationTokenSource.Token;
						// Runs SetCoverSourceWithDelay on a pool thread with this token. Any
						// exception, including cancellation, is swallowed by the catch below.
						await Task.Run(() => { SetCoverSourceWithDelay(ct); }, ct);
					}
                    catch (Exception)
                    {
						// The task is cancelled when the token is cancelled.
					}
				}
			}
		}

		/// <summary>
		/// Builds every child view once and sets the view's height. Which overlays exist is fixed
		/// by the arguments of this call.
		/// </summary>
		void InflateView(CollectionItem item, CollectionItemViewType viewType, double itemWidth, bool showIHaveItButton, bool showTitle, bool showRate, bool showIssues)
		{
			// Height is 1.52 times the width. For example, a width of 100 gives a cover 152 high.
			double imageXYRatio = 1.52; // 2:3
			double heightRequest = 0;

			// --- cover tap ---

			cover = new Image()
			{
				Aspect = Aspect.Fill,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
			};

			TapGestureRecognizer coverTap = new TapGestureRecognizer();
			coverTap.Tapped += (s, e) => {
				// The command is read when the tap happens and receives the current item, not the
				// item that was shown at inflation.
				if (this.ItemTapCommand != null)
                {
					this.ItemTapCommand.Execute(this.item);
				}
			};

			cover.GestureRecognizers.Add(coverTap);

			// Cover height follows the item's own type, while the total height below follows
			// viewType. A gallery item gets a square cover.
			if (item.TypeId != (int)CollectionItemType.Gallery)
            {
				heightRequest = itemWidth * imageXYRatio;
			}
            else
            {
				heightRequest = itemWidth;
			}

			// All bounds are absolute, so the cover spans the full given width.
			AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, itemWidth, heightRequest));
			Children.Add(cover);

			// The Collection badge is a darkened strip, 36 high and full width, across the bottom
			// of the cover. Its label sits centred near the bottom with a bottom margin of 10.
			if (viewType == CollectionItemViewType.Collection && showIssues)
            {
                // Collections.

                var issueNumberBackground = new BoxView();
                issueNumberBackground.BackgroundColor = Color.Black;
                issueNumberBackground.Opacity = 0.56;

                // The flags make y=1 mean the bottom edge and width 1 mean the full width; the
                // height of 36 stays absolute.
                AbsoluteLayout.SetLayoutBounds(issueNumberBackground, new Rectangle(0, 1, 1, 36));
                AbsoluteLayout.SetLayoutFlags(issueNumberBackground, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

                issueNumberLabel = new Label()
                {
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    Padding = new Thickness(1, 0),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                // The font is set by platform. On other platforms the default font and size apply.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        issueNumberLabel.FontFamily = "RobotoCondensed-Regular";
                        issueNumberLabel.FontSize = 13;
                        break;
                    case Device.Android:
                        issueNumberLabel.FontFamily = "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular";
                        issueNumberLabel.FontSize = 14;
                        break;
                }

                AbsoluteLayout.SetLayoutBounds(issueNumberLabel, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(issueNumberLabel, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

                Children.Add(issueNumberBackground);
                Children.Add(issueNumberLabel);
            }
            else if (item.TypeId != (int)CollectionItemType.Gallery)
            {
                // Comics and giveaways.

				issueNumberLabel = new Label()
				{
					BackgroundColor = (Color)Application.Current.Resources["IssueNumberRed"],
					TextColor = Color.White,
					Padding = new Thickness(10, 5),
					FontSize = 14,
					MaxLines = 2,
					LineBreakMode = LineBreakMode.TailTruncation,
					InputTransparent = true
				};

                // The red badge is anchored at the top-left corner of the cover at its natural
                // size. InputTransparent lets taps pass through to the cover.
                AbsoluteLayout.SetLayoutBounds(issueNumberLabel, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				Children.Add(issueNumberLabel);

				if (viewType == CollectionItemViewType.Comic)
				{
					// Comics.

					if (showTitle)
					{
						// The title starts 6 below the cover and is given 36 of height, matching
						// the +6 and +36 in CalculateHeight.
						heightRequest += 6;

						titleLabel = new Label()
						{
							MaxLines = 2,
							LineBreakMode = LineBreakMode.TailTruncation
						};

						titleLabel.FontSize = 12;
						titleLabel.TextColor = (Color)Application.Current.Resources["CoverTitleGrey"];

						AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0, heightRequest, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

						heightRequest += 36;

						Children.Add(titleLabel);
					}

					if (showRate)
					{
						ratingStar = new Image
                        {
							WidthRequest = 12,
							HeightRequest = 12,
							Source = "rate.png"
						};

						// When the owned button is shown, a bottom margin of 12 lifts the star.
						// The star's bounds grow by its right and bottom margins, so they become
						// 16 by 24, or 16 by 12 without the button.
						if (showIHaveItButton)
						{
							ratingStar.Margin = new Thickness(0, 0, 4, 12);
						}
						else
						{
							ratingStar.Margin = new Thickness(0, 0, 4, 0);
						}

						AbsoluteLayout.SetLayoutBounds(ratingStar, new Rectangle(0, 1, ratingStar.WidthRequest + ratingStar.Margin.Right, ratingStar.HeightRequest + ratingStar.Margin.Bottom));
						AbsoluteLayout.SetLayoutFlags(ratingStar, AbsoluteLayoutFlags.YProportional);

						ratingLabel = new Label()
						{
							TextColor = (Color)Application.Current.Resources["Value"],
							FontSize = 11,
							Margin = new Thickness(ratingStar.WidthRequest + ratingStar.Margin.Right, 0, 0, ratingStar.Margin.Bottom >= 2 ? ratingStar.Margin.Bottom - 2 : -1)
						};

						AbsoluteLayout.SetLayoutBounds(ratingLabel, new Rectangle(0, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags(ratingLabel, AbsoluteLayoutFlags.YProportional);

						Children.Add(ratingStar);
						Children.Add(ratingLabel);
					}
				}

				// ComicLite always gets the owned toggle; other non-collection types get it only
				// when asked. Gallery items never reach this point.
				if (showIHaveItButton || viewType == CollectionItemViewType.ComicLite)
				{
					ihaveItBorder = new BoxView()
					{
						WidthRequest = 36,
						HeightRequest = 36
					};

					// Slightly smaller than the border and inset by a margin of 1, so the border
					// colour shows around the fill.
					ihaveItFill = new BoxView()
					{
						WidthRequest = 34,
						HeightRequest = 34,
						Margin = new Thickness(1),
					};

					TapGestureRecognizer ihaveTap = new TapGestureRecognizer()
					{
						NumberOfTapsRequired = 1
					};

					// Flips only the look here; this handler does not change item.Owned itself.
					// The command then receives the item.
					ihaveTap.Tapped += (s, e) => {
						SetOwned(!this.item.Owned);

						if (this.IOwnedTapCommand != null)
                        {
							this.IOwnedTapCommand.Execute(this.item);
						}
					};

					ihaveItFill.GestureRecognizers.Add(ihaveTap);

					// The margins centre the 16 by 14 check inside the 36 by 36 button: 16 + 10 +
					// 10 = 36 and 14 + 11 + 11 = 36.
					checkImage = new Image
					{
						WidthRequest = 16,
						HeightRequest = 14,
						Margin = new Thickness(10, 11, 10, 11),
						InputTransparent = true
					};

					if (viewType == CollectionItemViewType.ComicLite)
					{
						// Should fill.

						AbsoluteLayout.SetLayoutBounds(ihaveItBorder, new Rectangle(0, 1, 1, 36));
						AbsoluteLayout.SetLayoutFlags(ihaveItBorder, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

						AbsoluteLayout.SetLayoutBounds(ihaveItFill, new Rectangle(0, 1, 1, 36));
						AbsoluteLayout.SetLayoutFlags(ihaveItFill, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

						AbsoluteLayout.SetLayoutBounds(checkImage, new Rectangle(0.5, 1, 36, 36));
						AbsoluteLayout.SetLayoutFlags(checkImage, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
					}
					else
					{
						// Should fit.

						AbsoluteLayout.SetLayoutBounds(ihaveItBorder, new Rectangle(1, 1, 36, 36));
						AbsoluteLayout.SetLayoutFlags(ihaveItBorder, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

						AbsoluteLayout.SetLayoutBounds(ihaveItFill, new Rectangle(1, 1, 36, 36));
						AbsoluteLayout.SetLayoutFlags(ihaveItFill, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

						AbsoluteLayout.SetLayoutBounds(checkImage, new Rectangle(1, 1, 36, 36));
						AbsoluteLayout.SetLayoutFlags(checkImage, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
					}

					Children.Add(ihaveItBorder);
					Children.Add(ihaveItFill);
					Children.Add(checkImage);
				}
			}

			// The total height comes from CalculateHeight by viewType, so containers that call it
			// with the same arguments get the same size.
			this.HeightRequest = CalculateHeight(viewType, itemWidth, showTitle, showRate, showIHaveItButton);
			this.MinimumHeightRequest = HeightRequest;
		}

		/// <summary>
		/// Owned shows a solid owned colour with a white check; not owned shows a grey border, a
		/// white fill and a grey check.
		/// </summary>
		void SetOwned(bool owned)
        {
			if (owned)
            {
				ihaveItBorder.BackgroundColor = (Color)Application.Current.Resources["Owned"];
				ihaveItFill.BackgroundColor = (Color)Application.Current.Resources["Owned"];
				checkImage.Source = "check_white.png";
			}
			else
            {
				ihaveItBorder.BackgroundColor = (Color)Application.Current.Resources["IHaveItGray"];
				ihaveItFill.BackgroundColor = Color.White;
				checkImage.Source = "check_gray.png";
			}
		}

		/// <summary>
		/// Hides or shows all three parts of the toggle together.
		/// </summary>
		void SetOwnedVisibility(bool visible)
        {
			ihaveItFill.IsVisible = checkImage.IsVisible = ihaveItBorder.IsVisible = visible;
		}

		/// <summary>
		/// Calculates the height from the given width value.
		/// </summary>
		/// <param name="width">The width for which we need the height.</param>
		/// <param name="title">If set to <c>true</c> title.</param>
		/// <param name="rate">If set to <c>true</c> rate.</param>
		/// <param name="ownedButton">If set to <c>true</c> owned button.</param>
		/// <returns>The height.</returns>
		public static double CalculateHeight(double width, bool title, bool rate, bool ownedButton)
		{
			// Treats the view as Comic. For example, a width of 100 with no options gives 152.
			return CalculateHeight(CollectionItemViewType.Comic, width, title, rate, ownedButton);	
		}

		/// <summary>
		/// Calculates the height from the given width value and details.
		/// </summary>
		/// <param name="viewType">The selected view type.</param>
		/// <param name="width">The width for which we need the height.</param>
		/// <param name="title">If set to <c>true</c> title.</param>
		/// <param name="rate">If set to <c>true</c> rate.</param>
		/// <param name="ownedButton">If set to <c>true</c> owned button.</param>
		/// <returns>The height.</returns>
		public static double CalculateHeight(CollectionItemViewType viewType, double width, bool title, bool rate, bool ownedButton)
		{
			// Height for Comic with width 100: the cover gives 152; a title adds 42; a rating adds
			// 10, or 22 without a title; the owned button adds 24 with a rating or 46 without.
			// With all three that is 152+42+10+24 = 228.
			double height = 0;

			// Unlike InflateView, this uses viewType instead of the item's type, so only the
			// Gallery view type is square.
			if (viewType != CollectionItemViewType.Gallery)
            {
				// We set a friendlier 2/3 ~ 3/2 ratio.
				height = width * 1.52;
			}
            else
            {
				// Galleries are max square (1x1) for the height.
				height = width;
			}

			// The bottom item section height is calculated only for comics or collections.
			if (viewType == CollectionItemViewType.Comic || viewType == CollectionItemViewType.ComicLite)
			{
				// The bottom section depends on which options are on. A rating needs less room
				// when a title already gives it space, and the owned button needs less when the
				// rating row already holds it.
				if (viewType == CollectionItemViewType.Comic)
				{
					// For comics.
					if (title)
                    {
						height += 6;
						height += 36; // titleHeight.
					}

					if (rate)
					{
						height += 10;
						if (!title)
						{
							height += 12;
						}
					}

					if (ownedButton)
					{
						height += 10;
						if (rate)
						{
							height += 14;
						}
						else
						{
							height += 36;
						}
					}
				}
				else if (viewType == CollectionItemViewType.ComicLite)
				{
					// For giveaways or collections.
					height += 40;
				}
			}

			// Rounded down to a whole number. For example, 101 × 1.52 = 153.52 gives 153.
			return Math.Floor(height);
		}

		/// <summary>
		/// Sets the cover source with delay.
		/// </summary>
		async void SetCoverSourceWithDelay(CancellationToken ct)
        {
			try
            {
				if (!ct.IsCancellationRequested)
                {
					Uri coverUrl = CompleteImageUrl();

					ct.ThrowIfCancellationRequested();

					DateTime loadingStartingTime = DateTime.Now;

					bool isInDiskCache = false;

					ct.ThrowIfCancellationRequested();

					DateTime cacheCheckTime = DateTime.Now;

					// Time spent so far is taken off the configured delay, so the total wait stays
					// near the setting.
					int cacheCheckDelta = (int)Math.Round(cacheCheckTime.Subtract(loadingStartingTime).TotalMilliseconds);

					int overallDelay = 0;

					if (isInDiskCache)
					{
						// An already cached image does not need to wait like the other ones (it's already loaded).
						overallDelay = CommonSettings.ImageCachedLoadDelay > 0 ? CommonSettings.ImageCachedLoadDelay - cacheCheckDelta : 0;
					}
					else
					{
						// For example, an ImageLoadDelay of 300 with 2 ms already spent leaves a
						// wait of 298 ms. A result of 0 or below means no wait.
						overallDelay = CommonSettings.ImageLoadDelay - cacheCheckDelta;
					}

					if (overallDelay > 0)
					{
						// The delay ends early with a cancellation exception when the token is
						// cancelled; the catch below swallows it.
						await Task.Delay(overallDelay, ct);
					}

					ct.ThrowIfCancellationRequested();

					// The image source must be set on the UI thread, so it is sent to the main
					// thread here.
					Device.BeginInvokeOnMainThread(() =>
					{
						// The URI was built from the item before the wait, so this sets the cover
						// of the item that started this load.
						cover.Source = coverUrl;
					});
				}
            }
			catch (Exception)
            {
				// OperationCanceledException is thrown when the token is cancelled.
			}
		}

		/// <summary>
		/// Returns the uri of the item image.
		/// </summary>
		/// <returns>The item image url.</returns>
		Uri CompleteImageUrl()
        {
			// Gallery items use the gallery thumbnail size and all other types use the small size.
			// The item's Pegi value is passed to ImageHelper in both cases.
			switch ((CollectionItemType)item.TypeId)
            {
				case CollectionItemType.Gallery:
					return ImageHelper.ToAbsoluteImageUri(item.Image, CommonEnums.ImageType.GalleryThumb, item.Pegi);
				default:
					return ImageHelper.ToAbsoluteImageUri(item.Image, CommonEnums.ImageType.Small, item.Pegi);
			}
		}

        #endregion
    }
}
