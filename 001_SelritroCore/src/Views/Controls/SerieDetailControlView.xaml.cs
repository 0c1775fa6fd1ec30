/*
 * Fills a serie detail panel from a SerieDetailViewModel and keeps it in step with later changes
 * to the owned, read and unread counts, the collecting status, the starting issue and the comics.
 * The constructor sets the binding context, builds the XAML children and calls LoadBindingContext,
 * which casts the context once into vm and copies the serie header into ratings, summary, authors,
 * owners, editions and reviews. It then runs OnOwnedIssuesChanged, OnUnreadIssuesChanged and
 * OnComicsChanged to draw the parts that depend on counts. Those public handlers, along with
 * OnReadIssuesChanged, OnUserSeriesStatusChanged and OnCollectFromChanged, read vm directly, so
 * they work only after vm has been set. Some widgets are made in code and inserted into Children,
 * whose order the owned-issues handler also changes by moving rateLangInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Xamarin.Forms;


namespace Selritro.Core.Views.Controls
{
    public partial class SerieDetailControlView : StackLayout
    {
        /// <summary>
        /// Set once by LoadBindingContext. It stays null when the context is not a
        /// SerieDetailViewModel, and every public On... handler dereferences it without a check.
        /// </summary>
        private SerieDetailViewModel vm;

        /// <summary>
        /// These widgets are built in code rather than XAML. allComicsRead and unreadComicsCount
        /// exist only for users who are not unlimited, so a non-null unreadComicsCount tells
        /// OnUnreadIssuesChanged which layout is in use.
        /// </summary>
        private Image allComicsRead;
        private Label unreadComicsCount;
        /// <summary>
        /// The read progress widgets stay null until BindRead... until BuildReadProgressMessage
        /// first runs. Until then, OnOwnedIssuesChanged counts one fewer child when it repositions
        /// rateLangInfo.
        /// </summary>
        private Grid readProgressMessage;
        private SimplePieChart readProgressChart;
        private Label readProgressPercentage;
        private Label readProgressCaption;

        public SerieDetailControlView(object bindingContext)
        {
            // The context is set before InitializeComponent, so the XAML children already inherit
            // it when they are created. LoadBindingContext needs the named elements, so it must
            // run last.
            BindingContext = bindingContext;
            InitializeComponent();
            LoadBindingContext();
        }

        /// <summary>
        /// Passes straight through to the owned chart. LoadBindingContext overwrites this value
        /// with vm.OwnedPercentage.
        /// </summary>
        public double OwnedPercentage
        {
            get { return ownedPieChart.Percentage; }
            set { ownedPieChart.Percentage = value; }
        }

        /// <summary>
        /// Passes through to the owned-read chart. For users who are not unlimited, that chart is
        /// hidden but still receives the value.
        /// </summary>
        public double OwnedReadPercentage
        {
            get { return ownedReadPieChart.Percentage; }
            set { ownedReadPieChart.Percentage = value; }
        }

        /// <summary>
        /// Passes through to the missingIssues label. OnOwnedIssuesChanged overwrites the label
        /// with the total minus the owned count.
        /// </summary>
        public string MissingIssues
        {
            get { return missingIssues.Text; }
            set { missingIssues.Text = value; }
        }

        private void LoadBindingContext()
        {
            // With no context, nothing is filled in and vm stays null.
            if (BindingContext == null)
            {
                return;
            }
            // A context of any other type leaves vm null and the panel unfilled. The handlers
            // called at the end only run inside this branch.
            vm = BindingContext as SerieDetailViewModel;
            if (vm != null && vm.Serie != null)
            {
                SerieHeader SerieHeader = vm.Serie;

                // The box widget is created only when the user has the bag shop enabled and the
                // series can go in the box; otherwise the container keeps whatever it held.
                if (vm.CurrentUserLogged.IsBagShopEnabled && vm.BoxStatus != CommonEnums.BoxUserEditionStatus.NotAvailable)
                {
                    SerieDetailBoxWidgetView boxWidget = new SerieDetailBoxWidgetView();
                    // Both bindings name the view model as their source explicitly, so the widget
                    // follows IssuesInBox and BoxStatus even though it sits in a container.
                    boxWidget.SetBinding(SerieDetailBoxWidgetView.IssuesProperty, new Binding("IssuesInBox", BindingMode.Default, null, null, null, BindingContext));
                    boxWidget.SetBinding(SerieDetailBoxWidgetView.StatusProperty, new Binding("BoxStatus", BindingMode.Default, null, null, null, BindingContext));
                    boxWidget.Command = vm.BoxWidgetCommand;
                    boxWidgetContainer.Content = boxWidget;
                }

                //Ratings
                rating.Rating = SerieHeader.RateStatistics.RateAvg;
                // The caption is the formatted rate count followed by the lower-cased reviews
                // word.
                ratingCount.Text = $"{CommonFunctions.GetFormattedNumber(SerieHeader.RateStatistics.RateCount, true)} {Strings.Strings.Reviews.ToLower()}";

                //Owners
                ownersCount.Text = CommonFunctions.GetFormattedNumber(SerieHeader.SeriesOwners?.Count ?? 0, true);

                //Serie info
                flag.Source = SerieHeader.Language.Id > 0 ? $"flag_{SerieHeader.Language.Id}.png" : null;
                flagName.Text = SerieHeader.Language.Name;
                // The summary falls back in order: Summary, then About, then a publisher line. The
                // format is appended only when it has text.
                if (!string.IsNullOrEmpty(SerieHeader.Summary))
                {
                    summary.Text = SerieHeader.Summary;
                }
                else if (!string.IsNullOrEmpty(SerieHeader.About))
                {
                    summary.Text = SerieHeader.About;
                }
                else
                {
                    summary.Text = $"{Strings.Strings.PublishedBy} {SerieHeader.Publisher.Name}";
                    if (!string.IsNullOrEmpty(SerieHeader.PublishingFormat))
                    {
                        summary.Text += $", {SerieHeader.PublishingFormat}";
                    }
                }

                moreInfo.Command = vm.SeeMoreInfoCommand;

                // The header and the list share one visibility. The commands and items are
                // assigned only when there is at least one author.
                mainAuthorsHeader.IsVisible = mainAuthors.IsVisible = SerieHeader.MainAuthors != null && SerieHeader.MainAuthors.Count() > 0;
                if (mainAuthors.IsVisible)
                {
                    mainAuthors.ItemTapCommand = vm.AuthorSelectedCommand;
                    mainAuthors.SeeMoreCommand = vm.SeeMoreAuthorsCommand;
                    mainAuthors.ItemsSource = SerieHeader.MainAuthors;
                }

                otherAuthorsHeader.IsVisible = otherAuthors.IsVisible = SerieHeader.OtherAuthors != null && SerieHeader.OtherAuthors.Count() > 0;
                if (otherAuthors.IsVisible)
                {
                    otherAuthors.ItemTapCommand = vm.AuthorSelectedCommand;
                    otherAuthors.SeeMoreCommand = vm.SeeMoreAuthorsCommand;
                    otherAuthors.ItemsSource = SerieHeader.OtherAuthors;
                }

                // Visibility depends only on the list being non-null. The title uses the singular
                // text for exactly one review and otherwise puts the count into the plural format.
                externalReviews.IsVisible = SerieHeader.ExternalReviews != null;
                if (externalReviews.IsVisible)
                {
                    externalReviewsTitle.Text = SerieHeader.ExternalReviews.Count == 1 ? Strings.Strings.ExternalReviewsTitleSingle : string.Format(Strings.Strings.ExternalReviewsTitle, SerieHeader.ExternalReviews.Count);
                    // This adds a tap recognizer without removing earlier ones, so the tap leads
                    // to the external reviews command.
                    externalReviews.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = vm.NavigateToExternalReviewsCommand
                    });
                }

                // This block counts GlobalOwners. The nearly identical block below counts
                // SeriesOwners and uses the edition text and command instead.
                owners.IsVisible = SerieHeader.GlobalOwners != null && SerieHeader.GlobalOwners.Count > 0;
                if (owners.IsVisible)
                {
                    // The number and the word for people are bold in the first span, and the
                    // explanatory text follows in a plain second span.
                    FormattedString formatted = new FormattedString();
                    formatted.Spans.Add(new Span
                    {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        Text = $"{CommonFunctions.GetFormattedNumber(SerieHeader.GlobalOwners.Count, false)} {Strings.Strings.People} ",
                    });
                    formatted.Spans.Add(new Span
                    {
                        FontSize = 16,
                        Text = Strings.Strings.PeopleHaveThisSerie,
                    });
                    owners.Title = formatted;
                    // The items are copied to a list before being handed to the control.
                    owners.ItemsSource = SerieHeader.GlobalOwners.Items.ToList();
                    owners.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = vm.NavigateToSerieOwnersListCommand
                    });
                }

                // The editions list is filled and given its tap command only when the serie has at
                // least one edition.
                moreEditions.IsVisible = SerieHeader.Editions != null && SerieHeader.Editions.Count > 0;
                if (moreEditions.IsVisible)
                {
                    moreEditionsList.ItemTapCommand = vm.EditionSelectedCommand;
                    moreEditionsList.ItemsSource = SerieHeader.Editions;
                }

                //Reviews
                userAvatar.Source = $"{CommonSettings.PREFIX_AVATAR_USER_IMAGE}{CommonSettings.CurrentUserLogged.Avatar}";
                userNickname.Text = CommonSettings.CurrentUserLogged.NickName;
                // When a rating date exists, it shows after the rated-at text in local time.
                // Otherwise a prompt to rate is shown.
                ratingDate.Text = vm.Serie.UserStatus.RatedAt != null ? $"{Strings.Strings.RatedAt} {DateHelper.ToLocalDate(vm.Serie.UserStatus.RatedAt.Value)}" : Strings.Strings.WhatDidYouThink;

                seriesOwners.IsVisible = SerieHeader.SeriesOwners != null && SerieHeader.SeriesOwners.Count > 0;
                if (seriesOwners.IsVisible)
                {
                    FormattedString formatted = new FormattedString();
                    formatted.Spans.Add(new Span
                    {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        Text = $"{CommonFunctions.GetFormattedNumber(SerieHeader.SeriesOwners.Count, false)} {Strings.Strings.People} ",
                    });
                    formatted.Spans.Add(new Span
                    {
                        FontSize = 16,
                        Text = Strings.Strings.PeopleHaveThisSerieEdition,
                    });
                    seriesOwners.Title = formatted;
                    seriesOwners.ItemsSource = SerieHeader.SeriesOwners.Items.ToList();
                    seriesOwners.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = vm.NavigateToEditionOwnersListCommand
                    });
                }

                // Rating statistics and categories sit inside the reviews section, so they stay
                // hidden whenever neither this edition nor the work's others have reviews, even if
                // averages exist.
                moreReviews.IsVisible = SerieHeader.Reviews != null && SerieHeader.Reviews.Any();
                // The section shows for this edition's reviews or for comments on other editions.
                // moreReviews itself needs reviews of this edition.
                reviews.IsVisible = moreReviews.IsVisible || SerieHeader.OtherEditionsCommentCount > 0;
                if (reviews.IsVisible)
                {
                    // Statistics need a positive average. Any one positive category average is
                    // enough to show the category breakdown.
                    rateStatistics.IsVisible = SerieHeader.RateStatistics.RateAvg > 0;
                    if (rateStatistics.IsVisible)
                    {
                        rateStatistics.RateAvg = SerieHeader.RateStatistics.RateAvg;
                        rateStatistics.RateCount = SerieHeader.RateStatistics.RateCount;
                        rateStatistics.RatingCounts = SerieHeader.RateStatistics.RatingCounts;
                    }
                    ratingCategories.IsVisible = SerieHeader.RateStatistics.RateScriptAvg > 0 || SerieHeader.RateStatistics.RateDrawingAvg > 0 || SerieHeader.RateStatistics.RatePublishingAvg > 0;
                    if (ratingCategories.IsVisible)
                    {
                        ratingCategories.RateScriptAvg = SerieHeader.RateStatistics.RateScriptAvg;
                        ratingCategories.RateDrawingAvg = SerieHeader.RateStatistics.RateDrawingAvg;
                        ratingCategories.RatePublishingAvg = SerieHeader.RateStatistics.RatePublishingAvg;
                    }
                    // The template must be set before the items source so that each review is
                    // created through CreateReviewTemplate.
                    BindableLayout.SetItemTemplate(reviewsList, CreateReviewTemplate());
                    BindableLayout.SetItemsSource(reviewsList, SerieHeader.Reviews);
                    moreReviews.Command = vm.NavigateToAllReviewsCommand;
                }

                // Unlimited users keep the owned-read chart and get a reading list icon bound to
                // InReadingList. Everyone else loses that chart, gets a wider pro icon, and gets
                // the separate unread number built below.
                if (vm.CurrentUserLogged.IsUnlimited)
                {
                    readingListIcon.WidthRequest = 18;
                    readingListIcon.Source = "reading_list.png";
                    readingListIcon.SetBinding(IsVisibleProperty, new Binding("InReadingList", BindingMode.Default, null, null, null, BindingContext));
                    // Caption colour is the read colour when the serie is Collecting or nothing is
                    // unread, and the light gray only for a serie not being collected with unread issues.
                    unreadCountCaption.TextColor = vm.UserSeriesStatus == UserSeriesStatus.Collecting ? (Color)Application.Current.Resources["MarkRead"] : vm.UnreadIssues > 0 ? (Color)Application.Current.Resources["TextLightGray"] : (Color)Application.Current.Resources["MarkRead"];
                }
                else
                {
                    ownedReadPieChart.IsVisible = false;
                    readingListIcon.WidthRequest = 33;
                    readingListIcon.Source = "pro.png";
                    BuildUnreadComicsCount();
                }
                // The chart colours set here follow only the status. OnOwnedIssuesChanged, called
                // next, recolours them when something is owned and also takes completion into
                // account.
                ownedPieChart.Percentage = vm.OwnedPercentage;
                ownedReadPieChart.Percentage = vm.OwnedReadPercentage;
                if (vm.UserSeriesStatus == UserSeriesStatus.Collecting)
                {
                    ownedPieChart.InnerColor = (Color)Application.Current.Resources["OwnedProgressBackground"];
                    ownedPieChart.ForegroundColor = (Color)Application.Current.Resources["Owned"];
                }
                else
                {
                    ownedPieChart.InnerColor = (Color)Application.Current.Resources["ProgressStoppedBackground"];
                    ownedPieChart.ForegroundColor = (Color)Application.Current.Resources["ProgressStoppedForeground"];
                }

                // These three calls draw the parts that depend on counts, using the same handlers
                // that later changes go through.
                OnOwnedIssuesChanged();
                OnUnreadIssuesChanged();
                OnComicsChanged();
            }
        }

        public void OnOwnedIssuesChanged()
        {
            // Nothing owned switches to the "have all comics" prompt, moves rateLangInfo up under
            // the first child, and hides the owned panel and the button.
            if (vm.OwnedIssues == 0)
            {
                //Owned 0
                if (!iHaveAllComics.IsVisible)
                {
                    iHaveAllComics.IsVisible = true;
                }
                if (mySeries.IsVisible)
                {
                    mySeries.IsVisible = false;
                }
                // This assumes Children already holds at least two items. The move happens only
                // when rateLangInfo is not already second, so repeated calls leave the order
                // alone.
                if (Children[1] != rateLangInfo)
                {
                    Children.Remove(rateLangInfo);
                    Children.Insert(1, rateLangInfo);
                    rateLangSeparator.IsVisible = false;
                }
                if (seeMyComicsButton.IsVisible)
                {
                    seeMyComicsButton.IsVisible = false;
                }
                // Read progress and the starting issue are refreshed here because both depend on
                // the owned count being zero.
                OnReadIssuesChanged();
                OnCollectFromChanged();
            }
            else
            {
                if (iHaveAllComics.IsVisible)
                {
                    iHaveAllComics.IsVisible = false;
                }
                if (!mySeries.IsVisible)
                {
                    mySeries.IsVisible = true;
                }
                // The panel moves back down only if it is still at index 1. The target is one
                // higher when readProgressMessage exists, because that grid takes a slot in
                // Children above it.
                if (Children[1] == rateLangInfo)
                {
                    Children.Remove(rateLangInfo);
                    Children.Insert(readProgressMessage == null ? 6 : 7, rateLangInfo);
                    rateLangSeparator.IsVisible = true;
                }
                // The read progress message applies only while nothing is owned, so it is hidden
                // here.
                if (readProgressMessage != null && readProgressMessage.IsVisible)
                {
                    readProgressMessage.IsVisible = false;
                }

                Color indicatorForeground;
                Color indicatorBackground;

                // A completed or up-to-date serie swaps the progress numbers for the icon and
                // caption. Both are set to the same visual state, "Completed" taking priority.
                if (vm.IsCompleted || vm.IsUpToDate)
                {
                    VisualStateManager.GoToState(completedIcon, vm.IsCompleted ? "Completed" : "UpToDate");
                    VisualStateManager.GoToState(completedCaption, vm.IsCompleted ? "Completed" : "UpToDate");
                    if (progressInfo.IsVisible)
                    {
                        progressInfo.IsVisible = false;
                    }
                    if (!completedIcon.IsVisible)
                    {
                        completedIcon.IsVisible = completedCaption.IsVisible = true;
                    }
                    // Completed uses the owned colours whatever the status. Up-to-date and
                    // in-progress series use them only while Collecting and otherwise use the
                    // stopped colours.
                    if (vm.IsCompleted)
                    {
                        indicatorForeground = (Color)Application.Current.Resources["Owned"];
                        indicatorBackground = (Color)Application.Current.Resources["OwnedProgressBackground"];
                    }
                    else
                    {
                        if (vm.UserSeriesStatus == UserSeriesStatus.Collecting)
                        {
                            indicatorForeground = (Color)Application.Current.Resources["Owned"];
                            indicatorBackground = (Color)Application.Current.Resources["OwnedProgressBackground"];
                        }
                        else
                        {
                            indicatorForeground = (Color)Application.Current.Resources["ProgressStoppedForeground"];
                            indicatorBackground = (Color)Application.Current.Resources["ProgressStoppedBackground"];
                        }
                    }
                }
                else
                {
                    // For example, 20 total and 15 owned shows "5" missing.
                    missingIssues.Text = (vm.TotalIssues - vm.OwnedIssues).ToString();
                    if (!progressInfo.IsVisible)
                    {
                        progressInfo.IsVisible = true;
                    }
                    if (completedIcon.IsVisible)
                    {
                        completedIcon.IsVisible = completedCaption.IsVisible = false;
                    }
                    if (vm.UserSeriesStatus == UserSeriesStatus.Collecting)
                    {
                        indicatorForeground = (Color)Application.Current.Resources["Owned"];
                        indicatorBackground = (Color)Application.Current.Resources["OwnedProgressBackground"];
                    }
                    else
                    {
                        indicatorForeground = (Color)Application.Current.Resources["ProgressStoppedForeground"];
                        indicatorBackground = (Color)Application.Current.Resources["ProgressStoppedBackground"];
                    }
                }

                // The colours are assigned only when they differ, which avoids redrawing the chart
                // when nothing changed.
                if (ownedPieChart.ForegroundColor != indicatorForeground)
                {
                    ownedPieChart.ForegroundColor = indicatorForeground;
                }
                if (ownedPieChart.InnerColor != indicatorBackground)
                {
                    ownedPieChart.InnerColor = indicatorBackground;
                }
                // The starting-issue line is refreshed in both branches because its visibility
                // depends on owning something.
                ownedCount.Text = vm.OwnedIssues.ToString();
                OnCollectFromChanged();
            }
        }

        public void OnReadIssuesChanged()
        {
            // Only unlimited users get a read progress message. For everyone else this handler
            // does nothing.
            if (vm.CurrentUserLogged.IsUnlimited)
            {
                // The message appears only when the user owns nothing from the serie but has read
                // some of it.
                if (vm.OwnedIssues == 0 && vm.ReadIssues > 0)
                {
                    // The grid is built on first need. Later calls reuse it and only toggle its
                    // visibility.
                    if (readProgressMessage == null)
                    {
                        BuildReadProgressMessage();
                    }
                    if (!readProgressMessage.IsVisible)
                    {
                        readProgressMessage.IsVisible = true;
                    }
                    // The ratio uses the serie's issue count. For example, 3 read of 12 gives 0.25
                    // and "25%", and the cast truncates, so 1 of 3 shows "33%".
                    readProgressChart.Percentage = (double)vm.ReadIssues / vm.Serie.IssuesCount;
                    readProgressPercentage.Text = $"{(int)((double)vm.ReadIssues / vm.Serie.IssuesCount * 100)}%";
                    // Reading every issue gives the all-read caption. Exactly one read gives the
                    // singular text, and other counts are put into the plural format.
                    if (vm.ReadIssues == vm.Serie.IssuesCount)
                    {
                        readProgressCaption.Text = $"{Strings.Strings.AllComicsRead}";
                    }
                    else
                    {
                        readProgressCaption.Text = vm.ReadIssues == 1 ? $"{Strings.Strings.YouHaveReadCollectionComic}" : string.Format($"{Strings.Strings.YouHaveReadCollectionComics}", vm.ReadIssues);
                    }
                }
                else
                {
                    if (readProgressMessage != null && readProgressMessage.IsVisible)
                    {
                        readProgressMessage.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows how many owned issues are left to read. Unlimited users get the count in the
        /// caption, coloured as in LoadBindingContext; basic users get the number in its own
        /// label, or a check once nothing is left, and the caption keeps only the words.
        /// </summary>
        public void OnUnreadIssuesChanged()
        {
            // This branch is the layout for users who are not unlimited. The number and the check
            // take turns, so exactly one of them shows.
            if (unreadComicsCount != null)
            {
                unreadComicsCount.Text = vm.UnreadIssues.ToString();
                unreadComicsCount.IsVisible = vm.UnreadIssues > 0;
                allComicsRead.IsVisible = vm.UnreadIssues == 0;
                unreadCountCaption.Text = vm.UnreadIssues == 0 ? Strings.Strings.AllComicsRead : Strings.Strings.ToRead;
            }
            else
            {
                // For example, 4 unread issues read "4 to read".
                unreadCountCaption.Text = vm.UnreadIssues == 0 ? Strings.Strings.AllComicsRead : $"{vm.UnreadIssues} {Strings.Strings.ToRead.ToLower()}";
                unreadCountCaption.TextColor = vm.UserSeriesStatus == UserSeriesStatus.Collecting ? (Color)Application.Current.Resources["MarkRead"] : vm.UnreadIssues > 0 ? (Color)Application.Current.Resources["TextLightGray"] : (Color)Application.Current.Resources["MarkRead"];
            }
        }

        /// <summary>
        /// Recolours the owned chart for the new status: collecting, or a completed serie, uses
        /// the owned colours and any other status the stopped ones, as OnOwnedIssuesChanged does.
        /// The unread caption follows the status too.
        /// </summary>
        public void OnUserSeriesStatusChanged(UserSeriesStatus status)
        {
            // The chart uses the status parameter, but OnUnreadIssuesChanged colours the caption
            // from vm.UserSeriesStatus. The caption matches the new status only once vm already
            // holds it.
            if (status == UserSeriesStatus.Collecting || vm.IsCompleted)
            {
                ownedPieChart.ForegroundColor = (Color)Application.Current.Resources["Owned"];
                ownedPieChart.InnerColor = (Color)Application.Current.Resources["OwnedProgressBackground"];
            }
            else
            {
                ownedPieChart.ForegroundColor = (Color)Application.Current.Resources["ProgressStoppedForeground"];
                ownedPieChart.InnerColor = (Color)Application.Current.Resources["ProgressStoppedBackground"];
            }
            OnUnreadIssuesChanged();
        }

        /// <summary>
        /// Shows from which issue the user collects the serie, only while something is owned and
        /// a starting issue is set. The owned and total counts already leave out the earlier
        /// issues, since the view model computes them.
        /// </summary>
        public void OnCollectFromChanged()
        {
            // A false result hides the line but leaves its old text in place.
            collectFromInfo.IsVisible = vm.OwnedIssues > 0 && vm.MySerie != null && vm.MySerie.StartAt.HasValue;
            if (collectFromInfo.IsVisible)
            {
                // For example, a serie collected from issue 5 reads "Collect from #5".
                collectFromInfo.Text = $"{Strings.Strings.CollectFrom} #{vm.MySerie.StartAt.Value}";
            }
        }

        /// <summary>
        /// Rebuilds the row of the serie's comics. While something is owned it shows the whole
        /// serie with its total; otherwise it shows the issues with their owned toggles. A missing
        /// or empty list hides the row.
        /// </summary>
        public void OnComicsChanged()
        {
            // The sequence is copied to a list once, so the count check and the view use the same
            // snapshot.
            var comics = vm.Comics?.ToList();
            comicsContainer.IsVisible = comics != null && comics.Count > 0;
            if (comicsContainer.IsVisible)
            {
                // The initializer assigns in order, so Category and the commands are set before
                // ItemsSource builds the row.
                comicsContainer.Content = new CollectionComicsView
                {
                    Category = vm.OwnedIssues > 0 ? CommonEnums.SeriesSampleComics.All : CommonEnums.SeriesSampleComics.Missing,
                    TotalIssues = vm.TotalIssues,
                    ItemTapCommand = vm.ItemSelectedCommand,
                    IOwnedTapCommand = vm.IOwnedTapCommand,
                    SeeMoreComicsCommand = vm.SeeComicsInSerieCommand,
                    ItemsSource = comics
                };
            }
        }

        /// <summary>
        /// Builds the read progress shown when comics of the serie were read but none is owned: a
        /// small read chart with the percentage in its centre and a caption beside it. It goes
        /// right after rateLangInfo, which sits at index 1 while nothing is owned; it starts
        /// hidden and OnReadIssuesChanged fills and shows it.
        /// </summary>
        private void BuildReadProgressMessage()
        {
            // Chart and percentage both go in the grid's first column, which is 48 wide like the
            // chart, so the bold percentage sits centred on top of the chart.
            readProgressChart = new SimplePieChart
            {
                WidthRequest = 48,
                HeightRequest = 48,
                StrokeWidth = 4,
                ForegroundColor = (Color)Application.Current.Resources["ReadProgressChart"],
                InnerColor = (Color)Application.Current.Resources["ReadProgressBackgroundLight"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            readProgressPercentage = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["ReadProgress"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            readProgressCaption = new Label
            {
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["Title"],
                VerticalTextAlignment = TextAlignment.Center
            };
            // Only the caption is moved to the second, star-width column. The other two children
            // keep the default column 0.
            Grid.SetColumn(readProgressCaption, 1);

            readProgressMessage = new Grid
            {
                Padding = new Thickness(16, 12),
                ColumnSpacing = 16,
                IsVisible = false
            };
            readProgressMessage.ColumnDefinitions.Add(new ColumnDefinition { Width = 48 });
            readProgressMessage.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            readProgressMessage.Children.Add(readProgressChart);
            readProgressMessage.Children.Add(readProgressPercentage);
            readProgressMessage.Children.Add(readProgressCaption);

            // The position is read from rateLangInfo's current index instead of a fixed number, so
            // the grid lands directly below it.
            Children.Insert(Children.IndexOf(rateLangInfo) + 1, readProgressMessage);
        }

        /// <summary>
        /// Basic users have no read chart, so the unread count gets a number of its own before
        /// the caption, with a check icon that takes its place once nothing is left to read.
        /// OnUnreadIssuesChanged fills both.
        /// </summary>
        private void BuildUnreadComicsCount()
        {
            // Bold and in the read colour, so the number stands apart from the caption text that
            // follows.
            unreadComicsCount = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["MarkRead"],
                VerticalTextAlignment = TextAlignment.Center
            };

            // The check starts hidden. OnUnreadIssuesChanged shows it only when the unread count
            // is zero.
            allComicsRead = new Image
            {
                Source = "check.png",
                WidthRequest = 16,
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            // Both go between the reading list icon and the caption.
            unreadInfo.Children.Insert(1, allComicsRead);
            // Inserting both at index 1, the check first, leaves the number before the check.
            unreadInfo.Children.Insert(1, unreadComicsCount);
        }

        /// <summary>
        /// Each review gets its own ComicReviewView with the issue number hidden and at most three
        /// lines. Because a review's BindingContext is the review itself, both commands are bound
        /// through contentPage's BindingContext.
        /// </summary>
        DataTemplate CreateReviewTemplate ()
        {
            return new DataTemplate (() => {
                var review = new ComicReviewView ();
                review.SetValue (ComicReviewView.ShowIssueNumberProperty, false);
                review.MaxLines = 3;
                review.SetBinding (ComicReviewView.UserTapCommandProperty, new Binding ("BindingContext.NavigateToUserProfileCommand", source: contentPage));
                review.SetBinding (ComicReviewView.ItemTapCommandProperty, new Binding ("BindingContext.NavigateToAllReviewsCommand", source: contentPage));
                return review;
            });
        }
    }
}
