/*
 * Holds a list of external reviews for binding, and when one is selected it opens that review's
 * URL and logs an analytics event. Setting ReviewsList replaces the whole list and raises a change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ExternalReviewsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private IList<ExternalReview> reviewsList;
        public IList<ExternalReview> ReviewsList
        {
            get => this.reviewsList;
            set
            {
                this.reviewsList = value;
                this.RaisePropertyChanged(nameof(this.ReviewsList));
            }
        }

        public Command<ExternalReview> ItemSelectedCommand { get; private set; }

        public ExternalReviewsViewModel()
        {
            this.firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            this.InitializeCommands();
        }

        private void InitializeCommands()
        {
            // Passes the selected review straight to the handler.
            this.ItemSelectedCommand = new Command<ExternalReview>(async (i) => await this.SelectedItemCommandExecute(i));
        }

        private async Task SelectedItemCommandExecute(ExternalReview selectedItem)
        {
            // The analytics event is logged only after OpenUrl's task finishes, so an exception
            // there skips the logging.
            await this.OpenUrl(selectedItem.Url);
            this.firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.VisitExternalReview, null);
        }
    }
}
