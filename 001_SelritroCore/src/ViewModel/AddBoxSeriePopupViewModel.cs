/*
 * Drives a popup that subscribes the user's box to a comic series and tells other screens the
 * outcome through MessagingCenter. A caller first picks one of the two Initialize overloads.
 * Preload then fetches the series status by id, and Load routes it into one of two places: into
 * Serie, which derives the starting-point and published-issue texts, or straight into NewItems
 * when the series is already in the box. Setting NewItems, from Load or from the add command,
 * switches the popup to its success state and sends ADD_BOX_SERIE_MESSAGE with the box items.
 * OnClose sends the same message with a null payload when nothing was added.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AddBoxSeriePopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Message key for both sends: the payload is a MyBoxEdition after an addition and null
        /// when the popup closes without one.
        /// </summary>
        public const string ADD_BOX_SERIE_MESSAGE = "addBoxSerie";


        /// <summary>
        /// Series id used by Preload and as the Id of the success payload; zero after
        /// ClearBindingContext.
        /// </summary>
        private int serieId;

        private string icon = "box_l.png";
        /// <summary>
        /// Holds the fetch result only between Preload and Load, which clears it.
        /// </summary>
        private MyBoxEditionStatus preloadData;
        private BoxEdition serie;
        private IList<BoxItem> newItems;


        #region Properties

        public BoxEdition Serie
		{
			get
			{
				return serie;
			}
            // OnSerieChanged runs after the notification, so StartingPoint and PublishedIssues are
            // recomputed whenever a non-null series is assigned.
            private set
            {
                serie = value;
                RaisePropertyChanged(nameof(Serie));
				OnSerieChanged();
            }
		}

        public string Icon
        {
            get { return icon; }
            private set
            {
                icon = value;
                RaisePropertyChanged(nameof(Icon));
            }
        }

        private string startingPoint;
        public string StartingPoint
        {
            get { return startingPoint; }
            private set
            {
                startingPoint = value;
                RaisePropertyChanged(nameof(StartingPoint));
            }
        }

        private string publishedIssues;
        public string PublishedIssues
        {
            get { return publishedIssues; }
            private set
            {
                publishedIssues = value;
                RaisePropertyChanged(nameof(PublishedIssues));
            }
        }


        public IList<BoxItem> NewItems
        {
            get { return newItems; }
            // OnNewItemsChanged runs before NewItems is announced, so Icon, Title and
            // NewItemsCaption already hold their success values when bindings react.
            private set
            {
                newItems = value;
                OnNewItemsChanged();
                RaisePropertyChanged(nameof(NewItems));
            }
        }

        private string newItemsCaption;
        public string NewItemsCaption
        {
            get { return newItemsCaption; }
            private set
            {
                newItemsCaption = value;
                RaisePropertyChanged(nameof(NewItemsCaption));
            }
        }

        #endregion

        #region Commands

        public Command AddSerieToBoxCommand { get; set; }

        public Command CloseCommand { get; set; }
        #endregion

        public AddBoxSeriePopupViewModel()
        {
            InitializeCommands();
        }

        #region Commands Methods

        /// <summary>
        /// Resets backing fields directly, so no change notifications, derived texts or messages
        /// are produced; only Title goes through its property.
        /// </summary>
        public override void ClearBindingContext()
        {
            serieId = 0;
            serie = null;
            newItems = null;
            icon = "box_l.png";
            Title = Strings.Strings.Subscribe;
            startingPoint = null;
            newItemsCaption = null;
            publishedIssues = null;
        }

        #endregion

        #region Preload

        /// <summary>
        /// Returns false when the fetch yields nothing; Load reads preloadData without a check, so
        /// it must only follow a Preload that returned true.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            await ExecuteAndWaitForLoad(async ()
                => preloadData = await WebApiProvider.GetBoxEditionAsync(serieId)
            );

            return preloadData != null;
        }

        public override void Load()
        {
            // An already-added series goes straight to the success state and never sets Serie, so
            // Serie keeps whatever an earlier Initialize gave it.
            if (preloadData.AddedToBox)
            {
                NewItems = preloadData.IssuesInBox;
            }
            else
            {
                Serie = preloadData.Edition;
            }
            preloadData = null;
        }

        public void Initialize(BoxEdition serie)
        {
            Serie = serie;
            this.serieId = serie.Id;
            this.ForceLoad = false; //No need to call webservice because we have all the data
        }

        /// <summary>
        /// Only the id is known here, so ForceLoad is set and Preload's fetch supplies the series
        /// data.
        /// </summary>
        public void Initialize(int serieId)
        {
            this.serieId = serieId;
            this.ForceLoad = true;
        }
        #endregion

        public void OnClose()
        {
            // After an addition OnNewItemsChanged has already sent the message with the items, so
            // the empty message is sent only when nothing was added.
            if (newItems == null)
            {
                MessagingCenter.Send<AddBoxSeriePopupViewModel, MyBoxEdition>(this, AddBoxSeriePopupViewModel.ADD_BOX_SERIE_MESSAGE, null);
            }
        }

        #region Private Methods

        private void InitializeCommands()
        {
            AddSerieToBoxCommand = new Command(async () => await AddSerieToBoxCommandExecute());
            CloseCommand = new Command(async () => await CloseCommandExecute());
        }

        private async Task AddSerieToBoxCommandExecute()
        {
            // Ignores taps while busy, so a second add request is not started on top of a running
            // one.
            if (IsBusy) { return; }

            await ExecuteInternetBoundAsync(async () =>
			{
				// Uses serie.Id rather than serieId, so Serie must have been set by
				// Initialize(BoxEdition) or by Load.
				AddSerieBoxResponse addedSerie = await WebApiProvider.AddSerieToBoxAsync(serie.Id);
				// A null response leaves the popup in its subscribe state.
				if (addedSerie != null)
				{
					NewItems = addedSerie.NewItems;
				}
			});
        }

        private async Task CloseCommandExecute()
        {
            await NavigationService.PopPopupAsync();
        }

        private void OnSerieChanged()
        {
            if (serie != null)
            {
                // For example a NextIssue of "12" formats ReceiveNumberAndLater with "12"; an
                // empty or null one falls back to the generic next-comics text.
                if (String.IsNullOrEmpty(serie.NextIssue))
                {
                    StartingPoint = Strings.Strings.ReceiveNextComics;
                }
                else {
                    StartingPoint = String.Format(Strings.Strings.ReceiveNumberAndLater, serie.NextIssue);
                }
                switch (serie.PublishedIssues)
                {
                    case 0:
                        PublishedIssues = Strings.Strings.NewRelease;
                        break;
                    case 1:
                        PublishedIssues = Strings.Strings.OnePublishedIssue;
                        break;
                    default:
                        // For example 5 issues gives "5 " followed by the lowercased
                        // PublishedIssues text; negative counts also land here.
                        PublishedIssues = $"{serie.PublishedIssues} {Strings.Strings.PublishedIssues.ToLowerInvariant()}";
                        break;
                }
            }

        }

        private void OnNewItemsChanged()
        {
            // A null list leaves the icon, title, caption and message untouched.
            if (newItems != null)
            {
                Icon = "success_l.png";
                Title = Strings.Strings.CollectionAdded;

                // Zero items means nothing is in the box yet; for example 3 items formats
                // NewComicsInBox with 3.
                switch (newItems.Count)
                {
                    case 0:
                        NewItemsCaption = Strings.Strings.SendComicsWhenPublished;
                        break;
                    case 1:
                        NewItemsCaption = Strings.Strings.NewComicInBox;
                        break;
                    default:
                        NewItemsCaption = String.Format(Strings.Strings.NewComicsInBox, newItems.Count);
                        break;
                }

                // Sent each time NewItems gets a non-null list, carrying serieId and that list.
                MessagingCenter.Send<AddBoxSeriePopupViewModel, MyBoxEdition>(this, AddBoxSeriePopupViewModel.ADD_BOX_SERIE_MESSAGE,
                        new MyBoxEdition() { Id = serieId, IssuesInBox = newItems });
            }
        }

        #endregion
    }
}
