/*
 * Fills the comic detail screen from a ComicDetailViewModel passed in as binding context. The
 * constructor that takes a context runs LoadBindingContext, which decides each zone's visibility
 * and text from the view model's Comic and connects buttons and tap recognizers to the view
 * model's commands. UpdateReadedState and UpdateMyComicSection are public so the read button and
 * the My Comic buttons can be refreshed later. Each of them casts BindingContext to
 * ComicDetailViewModel again. Review rows come from LoadDataTemplate, whose commands bind through
 * contentPage's BindingContext rather than the row's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicDetailControlView : StackLayout
    {
        /// <summary>
        /// Passes straight through to markReadButton.IsVisible; UpdateReadedState overwrites it
        /// with Readed || Owned, so a value set here holds only until that method runs again.
        /// </summary>
        public bool MarkReadVisibility
        {
            get
            {
                return markReadButton.IsVisible;
            }
            set
            {
                markReadButton.IsVisible = value;
            }
        }
        
        /// <summary>
        /// Reads and writes globalOwners.ItemsSource directly; LoadBindingContext also assigns
        /// viewModel.Owners there when the owners zone is shown.
        /// </summary>
        public List<UserData> OwnersItemSource
        {
            get
            {
                return globalOwners.ItemsSource;
            }
            set
            {
                globalOwners.ItemsSource = value;
            }
        }

        /// <summary>
        /// Only builds the XAML tree: LoadBindingContext is private and runs only from the other
        /// constructor, so no zones are filled and no commands are wired here.
        /// </summary>
        public ComicDetailControlView()
        {
            InitializeComponent();
        }

        public ComicDetailControlView(object bindingContext)
        {
            BindingContext = bindingContext;
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to named elements that only exist
            // once the XAML is loaded.
            LoadBindingContext();
        }

        private void LoadBindingContext() 
        {
            // A null context returns before any command is wired, leaving every element at its
            // XAML defaults. Any other context must be a ComicDetailViewModel, since the cast
            // below is used without a null check.
            if (BindingContext == null) 
            {
                return;
            }

            var viewModel = BindingContext as ComicDetailViewModel;
            
            // Comic info
            if (viewModel.Comic != null) {
                var item = viewModel.Comic;
                
                // Language and publisher
                flag.Source = item.Language.Id > 0 ? $"flag_{item.Language.Id}.png" : null;
                langPublisher.Text = item.Language.Name + "  ·  " + item.Publisher.Name;
                
                // Summary
                if (!string.IsNullOrEmpty(item.Summary)) {
                    summary.Text = item.Summary;
                } else {
                    // With no summary, a fallback line is built from the publisher and, if
                    // present, the friendly release date, giving e.g. "PublishedBy name, date".
                    summary.Text = Strings.Strings.PublishedBy + " " + item.Publisher.Name;
                    if (item.PubDate.HasValue) {
                        summary.Text += ", " + DateHelper.FriendlyReleaseDate(item.PubDate.Value, true);
                    }
                }

                // Authors
                authorsHeader.IsVisible = authors.IsVisible = item.Authors != null && item.Authors.Count() > 0;
                if (authors.IsVisible) {
                    authors.ItemTapCommand = viewModel.AuthorSelectedCommand;
                    authors.SeeMoreCommand = viewModel.SeeMoreAuthorsCommand;
                    authors.ItemsSource = item.Authors;
                }

                // External reviews
                externalReviewsZone.IsVisible = item.ExternalReviews != null && item.ExternalReviews.Any();
                if (externalReviewsZone.IsVisible)
                {
                    // A count of 1 picks the singular title; any other count is formatted into the
                    // plural title, e.g. 4 reviews yields ExternalReviewsTitle with 4.
                    externalReviewsTitle.Text = item.ExternalReviews.Count == 1 ? Strings.Strings.ExternalReviewsTitleSingle : string.Format(Strings.Strings.ExternalReviewsTitle, item.ExternalReviews.Count);
                }

                // Lists
                listsZone.IsVisible = item.ListCount > 0;
                if (listsZone.IsVisible)
                {
                    listsZoneTitle.Text = item.ListCount == 1 ? Strings.Strings.ListsContainingComicSingle : string.Format(Strings.Strings.ListsContainingComic, item.ListCount);
                }

                // Buy comic
                buyComicZone.IsVisible = item.BuyExternally;
                if (buyComicZone.IsVisible) {
                    // A positive MinPrice is shown through BuyFrom; a zero or negative price falls
                    // back to the FindAShop title.
                    buyComicZoneTitle.Text = item.MinPrice > 0 ? string.Format(Strings.Strings.BuyFrom, item.MinPrice.ToString()) : Strings.Strings.FindAShop;
                }

                // Gallery
                galleryZone.IsVisible = item.Gallery.Count() > 0;
                if (galleryZone.IsVisible) {
                    gallery.ItemTapCommand = viewModel.DedicationSelectedCommand;
                    gallery.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Dedication>(item.Gallery);
                }
                
                // Other editions
                otherEditionsZone.IsVisible = item.MoreEditions != null && item.MoreEditions.Any();
                if (otherEditionsZone.IsVisible) {
                    otherEditions.ItemTapCommand = viewModel.EditionSelectedCommand;
                    otherEditions.ItemsSource = item.MoreEditions;
                }                

                // User rating and comment
                ratingDate.Text = item.UserStatus.RatedAt.HasValue ? Strings.Strings.RatedAt + " " + DateHelper.ToLocalDate(item.UserStatus.RatedAt.Value, true) : Strings.Strings.WhatDidYouThink;

                // Other owners
                globalOwners.IsVisible = item.IssueOwners != null && item.IssueOwners.Count > 0 && item.IsPublished;
                if (globalOwners.IsVisible) {
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span()
                    {
                        FontSize = 16,
                        Text = string.Format("{0} {1} ", item.IssueOwners.Count, Strings.Strings.People),
                        FontAttributes = FontAttributes.Bold
                    });
                    formattedText.Spans.Add(new Span()
                    {
                        FontSize = 16,
                        Text = Strings.Strings.PeopleHaveThisComic
                    });
                    globalOwners.Title = formattedText;
                    globalOwners.ItemsSource = viewModel.Owners;
                }

                // Reviews
                reviewsZone.IsVisible = item.Reviews != null && item.Reviews.Any() || item.OtherEditionsCommentCount > 0;
                if (reviewsZone.IsVisible)
                {
                    // Issue statistics win when present; otherwise series statistics are used, so
                    // SerieRateStatistics must then be non-null.
                    rateStatistics.IsVisible = item.RateStatistics != null ? (item.RateStatistics.RateAvg > 0) : item.SerieRateStatistics.RateAvg > 0;
                    if (rateStatistics.IsVisible)
                    {
                        if (item.RateStatistics != null)
                        {
                            rateStatistics.RateAvg = item.RateStatistics.RateAvg;
                            rateStatistics.RateCount = item.RateStatistics.RateCount;
                            rateStatistics.RatingCounts = item.RateStatistics.RatingCounts;
                        } 
                        else
                        {
                            rateStatistics.RateAvg = item.SerieRateStatistics.RateAvg;
                            rateStatistics.RateCount = item.SerieRateStatistics.RateCount;
                            rateStatistics.RatingCounts = item.SerieRateStatistics.RatingCounts;
                        }

                        // Rating categories charts
                        if (item.IsOneShot)
                        {
                            if (item.SerieRateStatistics.RateScriptAvg > 0 || item.SerieRateStatistics.RateDrawingAvg > 0 || item.SerieRateStatistics.RatePublishingAvg > 0)
                            {
                                ratingCategoriesChartsContainer.Content = new RatingCategoriesView()
                                {
                                    RateScriptAvg = item.SerieRateStatistics.RateScriptAvg,
                                    RateDrawingAvg = item.SerieRateStatistics.RateDrawingAvg,
                                    RatePublishingAvg = item.SerieRateStatistics.RatePublishingAvg,
                                    Margin = new Thickness(0, 0, 0, 22)
                                };
                            }
                        }
                    }
                    // The template factory builds a fresh ComicReviewView for every review item.
                    BindableLayout.SetItemTemplate(reviews, new DataTemplate(LoadDataTemplate));
                    BindableLayout.SetItemsSource(reviews, item.Reviews);
                }
                
                // Read button
                UpdateReadedState();

                // My Comic section
                UpdateMyComicSection();
            }

            // Read button
            markReadButton.Command = viewModel.IReadItCommand;
            
            // My Comic section
            signaturesButton.Command = viewModel.EditMyComicCommand;
            // All four My Comic buttons open the same edit command.
            placeButton.Command = viewModel.EditMyComicCommand;
            noteButton.Command = viewModel.EditMyComicCommand;
            conservationButton.Command = viewModel.EditMyComicCommand;

            // Description
            langPublisher.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToPublisherCommand
            });
            moreInfo.Command = viewModel.SeeMoreInfoCommand;

            // External reviews
            externalReviewsZone.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToExternalReviewsCommand
            });

            // Lists
            listsZone.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToComicListsCommand
            });

            // Buy comic
            buyComicZone.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToBuyComicCommand
            });

            // Rating and reviews
            userRating.RateCommand = viewModel.RateCommand;
            userReview.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.ShowCommentViewCommand
            });
            writeReview.Command = viewModel.ShowCommentViewCommand;

            globalOwners.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToOwnersListCommand
            });

            rateStatistics.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = viewModel.NavigateToAllReviewsCommand
            });
            allReviews.Command = viewModel.NavigateToAllReviewsCommand;
        }

        public void UpdateMyComicSection()
        {
            var viewModel = BindingContext as ComicDetailViewModel;

            var item = viewModel.MyComic;
            // A null MyComic leaves the whole section as it was.
            if (item != null) 
            {
                // Each button switches between an On and an Off visual state. The label text
                // follows the signature count: 1 gives "1 signature" in lower case, 3 gives "3
                // Signatures", and 0 shows the plain Signature caption.
                VisualStateManager.GoToState(signaturesButton, item.Signatures > 0 ? "SignaturesOn" : "SignaturesOff");
                if (item.Signatures > 0)
                {
                    signaturesLabel.Text = item.Signatures == 1 ? $"1 { Strings.Strings.Signature.ToLowerInvariant() }" :  $"{ item.Signatures } { Strings.Strings.Signatures }";
                } 
                else
                {
                    signaturesLabel.Text = Strings.Strings.Signature;
                }
                // The colour keys DefaultTextAlt and CoverBorderGrey must exist in the application
                // resources and hold Color values, or the lookup and cast fail.
                signaturesLabel.TextColor = item.Signatures > 0 ? (Color)Application.Current.Resources["DefaultTextAlt"] : (Color)Application.Current.Resources["CoverBorderGrey"];

                VisualStateManager.GoToState(placeButton, !string.IsNullOrEmpty(item.Place) ? "PlaceOn" : "PlaceOff");
                placeLabel.Text = !string.IsNullOrEmpty(item.Place) ? item.Place : Strings.Strings.Place;
                placeLabel.TextColor = !string.IsNullOrEmpty(item.Place) ? (Color)Application.Current.Resources["DefaultTextAlt"] : (Color)Application.Current.Resources["CoverBorderGrey"];

                VisualStateManager.GoToState(noteButton, item.HasNote ? "NoteOn" : "NoteOff");
                noteLabel.Text = item.HasNote ? Strings.Strings.HaveANote : Strings.Strings.NotHaveNote;
                noteLabel.TextColor = item.HasNote ? (Color)Application.Current.Resources["DefaultTextAlt"] : (Color)Application.Current.Resources["CoverBorderGrey"];

                VisualStateManager.GoToState(conservationButton, item.Grade.HasValue ? "ConservationOn" : "ConservationOff");
                // A grade value is cast to CommonEnums.ComicGrades to get its abbreviation and
                // name; with no grade the button shows "?" and the label the generic Grade
                // caption.
                conservationButton.Text = item.Grade.HasValue ? CommonFunctions.GetComicGradeAbbreviation((CommonEnums.ComicGrades)item.Grade.Value) : "?";
                conservationLabel.Text = item.Grade.HasValue ? CommonFunctions.GetComicGradeName((CommonEnums.ComicGrades)item.Grade.Value) : Strings.Strings.Grade;
                conservationLabel.TextColor = item.Grade.HasValue ? (Color)Application.Current.Resources["DefaultTextAlt"] : (Color)Application.Current.Resources["CoverBorderGrey"];
            }
        }

        public void UpdateReadedState() 
        {
            var viewModel = BindingContext as ComicDetailViewModel;
            
            // There are three states. ReadedDisabled is used when the user isn't unlimited,
            // ReadedOff when unlimited but unread, and ReadedOn when read. The first effect on the
            // button is cast to ButtonContentEffect, so it must be that type. Off centres the
            // content in capitals; On aligns it to the start without capitals.
            var status = "ReadedDisabled";
            if (CommonSettings.CurrentUserLogged.IsUnlimited)
            {
                status = "ReadedOff";
                ((ButtonContentEffect)markReadButton.Effects.FirstOrDefault()).ContentAlignment = LayoutAlignment.Center;
                ((ButtonContentEffect)markReadButton.Effects.FirstOrDefault()).AllCaps = true;
                if (viewModel.Readed) 
                {
                    status = "ReadedOn";
                    ((ButtonContentEffect)markReadButton.Effects.FirstOrDefault()).ContentAlignment = LayoutAlignment.Start;
                    ((ButtonContentEffect)markReadButton.Effects.FirstOrDefault()).AllCaps = false;

                    // The button text is only replaced in the read state, with the formatted date
                    // if ReadedAt is known.
                    markReadButton.Text = viewModel.ReadedAt.HasValue ? Strings.Strings.ReadedAt + " " + GetFormattedDate(viewModel.ReadedAt.Value) : Strings.Strings.Readed;
                }
            }
            VisualStateManager.GoToState(markReadButton, status);
            // Visibility depends only on Readed or Owned, not on the state chosen above.
            markReadButton.IsVisible = viewModel.Readed || viewModel.Owned;
        }

        private string GetFormattedDate(DateTime date)
        {
            // Compared against the local current year: a date in this year shows day and month
            // only, any other year the full date.
            return DateTime.Now.Year == date.Year ? DateHelper.ToDayMonth(date) : DateHelper.ToDate(date);
        }

        private object LoadDataTemplate()
        {
            // Rows hide the issue number and cap text at 3 lines. Both commands bind to
            // contentPage's BindingContext, so they resolve on the screen's view model while each
            // row's own context is its review.
            var comicReviewView = new ComicReviewView();
            comicReviewView.SetValue(ComicReviewView.ShowIssueNumberProperty, false);
            comicReviewView.MaxLines = 3;
            comicReviewView.SetBinding(ComicReviewView.UserTapCommandProperty, new Binding("BindingContext.NavigateToUserProfileCommand", source: contentPage));
            comicReviewView.SetBinding(ComicReviewView.ItemTapCommandProperty, new Binding("BindingContext.NavigateToAllReviewsCommand", source: contentPage));
            return comicReviewView;
        }
    }
}
