/*
 * Runs a step-by-step rating flow for a series or a single comic: overall rate, then script,
 * drawing and publishing, then an optional written review. Setting Header copies the existing
 * rates into rateResponse and builds ratingSteps, one entry per step. NextStepCommand reads the
 * entry for CurrentStep, stores its rate in rateResponse, moves the view to the next step on the
 * main thread and sends that rate to the API. FinishReviewCommand sends the review text and shows
 * the thanks view. On leaving, CanGoBack broadcasts rateResponse through MessagingCenter so other
 * pages receive the final rates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class RateSeriesViewModel : ViewModelBase
    {
        /// <summary>
        /// MessagingCenter key under which CanGoBack sends the final SeriesRateResponse;
        /// subscribers must use the same key and sender type.
        /// </summary>
        public const string RATED_SERIES_MESSAGE = "ratedSeries";

        private readonly IMailboxService mailboxService;

        private SeriesRateHeader header;
        /// <summary>
        /// Running copy of the user's rates and review, seeded from Header and updated as each step
        /// is confirmed; it is what CanGoBack broadcasts.
        /// </summary>
        private SeriesRateResponse rateResponse;

        private List<SeriesRateInfo> ratingSteps;

        private SeriesRateStep currentStep;
        private string defaultRateDescription;
        /// <summary>
        /// Starts true because the first step can always be confirmed; later steps set it from
        /// whether a rate above zero exists.
        /// </summary>
        private bool allowContinue = true;
        private bool showCommentView;
        private bool showThanksView;

        #region Bindable Properties
        /// <summary>
        /// A null header skips seeding and step building, which ClearBindingContext relies on when
        /// it resets the page.
        /// </summary>
        public SeriesRateHeader Header
        {
            get { return header; }
            set
            {
                header = value;
                if (header != null)
                {
                    rateResponse = new SeriesRateResponse 
                    { 
                        SerieId = header.SerieId,
                        Rate = header.Rate,
                        RateScript = header.RateScript,
                        RateDrawing = header.RateDrawing,
                        RatePublishing = header.RatePublishing
                    };
                    InitializeRateCategories();
                }
                RaisePropertyChanged("Header");
            }
        }
        /// <summary>
        /// Also notifies NextButtonText because that text depends on the current step.
        /// </summary>
        public SeriesRateStep CurrentStep { get { return currentStep; } set { currentStep = value; RaisePropertyChanged("CurrentStep"); RaisePropertyChanged("NextButtonText"); } }
        public string DefaultRateDescription { get { return defaultRateDescription; } set { defaultRateDescription = value; RaisePropertyChanged("DefaultRateDescription"); } }
        public List<SeriesRateInfo> RatingSteps { get { return ratingSteps; } set { ratingSteps = value; RaisePropertyChanged("RatingSteps"); } }
        /// <summary>
        /// Notifies only on a real change, so repeated rate changes with the same outcome do not
        /// refresh the view.
        /// </summary>
        public bool AllowContinue { get { return allowContinue; } set { if (allowContinue != value) { allowContinue = value; RaisePropertyChanged("AllowContinue"); } } }
        public bool ShowCommentView { get { return showCommentView; } set { showCommentView = value; RaisePropertyChanged("ShowCommentView"); } }
        public bool ShowThanksView { get { return showThanksView; } set { showThanksView = value; RaisePropertyChanged("ShowThanksView"); } }
        /// <summary>
        /// The last step, Review, shows the ready caption; all earlier steps show next.
        /// </summary>
        public string NextButtonText { get { return CurrentStep == SeriesRateStep.Review ? Strings.Strings.Ready : Strings.Strings.Next; } }
        public Command NextStepCommand { get; private set; }
        public Command<double> ChangeDefaultRateCommand { get; private set; }
        public Command<double> ChangeRateCommand { get; private set; }
        public Command<string> FinishReviewCommand { get; private set; }
        public Command ShowCommentViewCommand { get; private set; }
        #endregion

        #region Constructor and bindable methods
        public RateSeriesViewModel()
        {
            mailboxService = DependencyService.Get<IMailboxService>();
            InitializeCommands();
        }

        /// <summary>
        /// Resets to the first step and drops the response so a reused instance starts a fresh
        /// flow.
        /// </summary>
        public override void ClearBindingContext()
        {
            Header = null;
            CurrentStep = SeriesRateStep.Default;
            rateResponse = null;
        }

        /// <summary>
        /// Always allows leaving, but first sends rateResponse, even if the user stopped partway
        /// through.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            MessagingCenter.Send<RateSeriesViewModel, SeriesRateResponse>(this, RATED_SERIES_MESSAGE, rateResponse);
            return Task.FromResult(true);
        }

        private void InitializeCommands()
        {
            NextStepCommand = new Command(async () => { await NextStepCommandExecute(); });
            ChangeDefaultRateCommand = new Command<double>((rate) => { ChangeDefaultRateCommandExecute(rate); });
            ChangeRateCommand = new Command<double>((rate) => { ChangeRateCommandExecute(rate); });
            FinishReviewCommand = new Command<string>(async (review) => { await FinishReviewCommandExecute(review); });
            ShowCommentViewCommand = new Command(() => { ShowCommentViewCommandExecute(); });
        }
        #endregion

        #region Bindable Commands methods
        /// <summary>
        /// Each step is saved as soon as it is confirmed, so a user who leaves midway keeps the
        /// rates already sent.
        /// </summary>
        private async Task NextStepCommandExecute() 
        {
            // Relies on each step's numeric enum value equaling the position where
            // InitializeRateCategories added it, Default at 0 through Review at 4.
            SeriesRateInfo currentCategory = ratingSteps[(int)CurrentStep];

            switch (currentCategory.Type)
            {
                case SeriesRateStep.Default:
                    // The overall rate is stored without a check above zero, unlike the later
                    // steps.
                    rateResponse.Rate = currentCategory.Rate;
                    Device.BeginInvokeOnMainThread(() => 
                    { 
                        CurrentStep = SeriesRateStep.Script;
                        // A script rate already present from the header, for example 3, lets the
                        // user continue at once; 0 blocks until a rate is chosen.
                        AllowContinue = ratingSteps[1].Rate > 0;
                    });

                    // A header with ComicId above zero rates that comic; otherwise the overall
                    // rate goes to the series.
                    if (header.ComicId > 0) {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            await WebApiProvider.RateComicAsync(header.ComicId, currentCategory.Rate);
                        });
                    } else {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            await WebApiProvider.RateSerieAsync(header.SerieId, ApiSeriesRate.Default, currentCategory.Rate);
                        });
                    }

                    break;
                case SeriesRateStep.Script:
                    // With a rate of 0 nothing is stored, sent or advanced, so the flow stays on
                    // this step; Drawing and Publishing behave the same.
                    if (currentCategory.Rate > 0)
                    {
                        rateResponse.RateScript = currentCategory.Rate;
                        Device.BeginInvokeOnMainThread(() => 
                        { 
                            CurrentStep = SeriesRateStep.Drawing;
                            AllowContinue = ratingSteps[2].Rate > 0;
                        });
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () => 
                        {
                            await WebApiProvider.RateSerieAsync(header.SerieId, ApiSeriesRate.Script, currentCategory.Rate); 
                        });                  
                    }
                    break;
                case SeriesRateStep.Drawing:
                    if (currentCategory.Rate > 0)
                    {
                        rateResponse.RateDrawing = currentCategory.Rate;
                        Device.BeginInvokeOnMainThread(() => 
                        { 
                            CurrentStep = SeriesRateStep.Publishing;
                            AllowContinue = ratingSteps[3].Rate > 0;
                        });
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () => 
                        {   
                            await WebApiProvider.RateSerieAsync(header.SerieId, ApiSeriesRate.Drawing, currentCategory.Rate); 
                        });  
                    }
                    break;
                case SeriesRateStep.Publishing:
                    if (currentCategory.Rate > 0)
                    {
                        rateResponse.RatePublishing = currentCategory.Rate;
                        // When the series is already reviewed there is no Review step in the list,
                        // so the flow ends here instead of advancing.
                        if (!header.IsReviewed)
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {                                 
                                CurrentStep = SeriesRateStep.Review;
                                AllowContinue = true;
                            });
                            await ExecuteInternetBoundWithoutIsBusyAsync(async () => 
                            {
                                await WebApiProvider.RateSerieAsync(header.SerieId, ApiSeriesRate.Publishing, currentCategory.Rate); 
                            });
                        }
                        else
                        {
                            // This path waits for the save to finish before going back, using the
                            // busy-showing variant rather than the silent one.
                            await ExecuteInternetBoundAsync(async () => 
                            {
                                await WebApiProvider.RateSerieAsync(header.SerieId, ApiSeriesRate.Publishing, currentCategory.Rate); 
                            });
                            await GoBack();
                        }
                    }
                    break;
                case SeriesRateStep.Review:
                    // The review text itself is sent through FinishReviewCommand; confirming this
                    // step just leaves the page.
                    await GoBack();
                    break;
            }
        }

        /// <summary>
        /// Only gates the next button; nothing in this class writes the chosen value into
        /// SeriesRateInfo.Rate, which NextStepCommandExecute reads.
        /// </summary>
        private void ChangeRateCommandExecute(double rate)
        {
            AllowContinue = rate > 0;
        }

        /// <summary>
        /// Updates only the caption under the overall rate as the user moves it.
        /// </summary>
        private void ChangeDefaultRateCommandExecute(double rate) 
        {
            DefaultRateDescription = GetDefaultRateDescription(rate);
        }

        private async Task FinishReviewCommandExecute(string review)
        {
            // A null review does nothing at all and leaves the comment view open.
            if (review != null)
            {
                ShowCommentView = false;
                // "  great read  " is sent as "great read"; text of only spaces is sent as null,
                // meaning no review.
                if (string.IsNullOrWhiteSpace(review))
                {
                    review = null;
                }
                else
                {
                    review = review.Trim();
                }
                rateResponse.Review = review;
                // As with the overall rate, a comic id above zero routes the review to that comic
                // instead of the series.
                if (header.ComicId > 0){
                    await ExecuteInternetBoundAsync(async () => 
                    {
						await WebApiProvider.ReviewComicAsync(header.ComicId, review); 
					});
                } else {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        await WebApiProvider.ReviewSerieAsync(header.SerieId, review);
                    });
                }
                // The comment view is already hidden at this point; the thanks view appears 200 ms
                // after the server call returns.
                await Task.Delay(200);
                ShowThanksView = true;
            }
        }

        private void ShowCommentViewCommandExecute() 
        {
            ShowCommentView = true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds four steps, or five when the series has not been reviewed, in the order
        /// NextStepCommandExecute indexes them. Each step starts with the rate already saved for
        /// it.
        /// </summary>
        private void InitializeRateCategories()
        {
            ratingSteps = new List<SeriesRateInfo>();
            // The overall step has no caption or description; its text comes from
            // DefaultRateDescription instead.
            ratingSteps.Add(new SeriesRateInfo { Type = SeriesRateStep.Default, Rate = Header.Rate});
            DefaultRateDescription = GetDefaultRateDescription(Header.Rate);
            ratingSteps.Add(new SeriesRateInfo { Type = SeriesRateStep.Script, Caption = Strings.Strings.ScriptUppercase, Description = Strings.Strings.ScriptCaption, Rate = Header.RateScript });
            ratingSteps.Add(new SeriesRateInfo { Type = SeriesRateStep.Drawing, Caption = Strings.Strings.DrawingUppercase, Description = Strings.Strings.DrawingCaption, Rate = Header.RateDrawing });
            ratingSteps.Add(new SeriesRateInfo { Type = SeriesRateStep.Publishing, Caption = Strings.Strings.EditionUppercase, Description = Strings.Strings.EditionCaption, Rate = Header.RatePublishing });
            // The Review step carries no rate; adding it only when not reviewed is what lets
            // Publishing end the flow for reviewed series.
            if (!Header.IsReviewed) { ratingSteps.Add(new SeriesRateInfo { Type = SeriesRateStep.Review, Caption = Strings.Strings.ShareYourExperience, Description = Strings.Strings.HelpOtherUsers }); }
            RatingSteps = ratingSteps;
        }

        /// <summary>
        /// Matches only whole values 1 to 5, which the switch compares as doubles. For example 4
        /// gives the I-like-it text, while 4.5 or 0 give null.
        /// </summary>
        private string GetDefaultRateDescription(double rate) 
        {
            switch (rate)
            {
                case 1:
                    return Strings.Strings.ComicRateIDidNotLikeAnything;
                case 2:
                    return Strings.Strings.ComicRateIDidNotLike;
                case 3:
                    return Strings.Strings.ComicRateNotBad;
                case 4:
                    return Strings.Strings.ComicRateILikeIt;
                case 5:
                    return Strings.Strings.ComicRateLikeItALot;
                default:
                    return null;
            }
        }
        #endregion
    }
}
