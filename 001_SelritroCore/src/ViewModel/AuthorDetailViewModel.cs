/*
 * Shows an author's detail screen as a list of titled sections and runs the commands bound to
 * them. Initialize stores the author and uses its name as the title. Preload sets IsBusy and
 * fetches the detail for that author's id into preloadData. Load turns that detail into Groups
 * through SetAuthorGroups, keeps the share path in url, clears preloadData and IsBusy, and logs a
 * navigation event. All four commands check and set the shared IsSilentlyBusy flag, so while one
 * is awaiting a navigation or the share request, taps on any of them are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Selritro.Core.ViewModel
{
    public class AuthorDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService and used for the navigation
        /// event in Load and the share event in ShareCommandExecute.
        /// </summary>
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private Author header;
        public Author Header
        {
            get { return header; }
            private set
            {
                header = value;
                RaisePropertyChanged("Header");
            }
        }

        /// <summary>
        /// Holds the fetched detail only between Preload and Load. Load reads it without a null
        /// check, so Load relies on running after a Preload that returned true, and it sets the
        /// field back to null once it has been used.
        /// </summary>
        private AuthorDetail preloadData;

        private List<CollectionHeader> groups;
        public List<CollectionHeader> Groups
        {
            get { return groups; }
            private set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

        public Command<CollectionHeader> SeeMoreCommand { get; private set; }
        public Command<CollectionItem> SelectedItemCommand { get; private set; }
        public Command<Category> SelectedPublisherCommand { get; private set; }
        public Command ShareCommand { get; private set; }

        /// <summary>
        /// Relative path taken from the fetched detail and appended to the site base when sharing.
        /// It stays null until Load runs, and in that case the shared link is just the base
        /// address.
        /// </summary>
        private string url;

        public AuthorDetailViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            // Starts empty so bindings have a list before Load replaces it with the built
            // sections.
            Groups = new List<CollectionHeader>();

            InitializeCommands();
        }

        /// <summary>
        /// Must run before Preload, which reads the id from header. The backing field is set
        /// directly, so no Header change is raised here.
        /// </summary>
        public void Initialize(Author author)
        {
            header = author;

            Title = author.Name;
        }

        private void InitializeCommands()
        {
            SeeMoreCommand = new Command<CollectionHeader>(async (CollectionHeader selectedHeader) =>
                await SeeMoreCommandExecute(selectedHeader));

            SelectedItemCommand = new Command<CollectionItem>(async (CollectionItem selectedItem) =>
                await SelectedItemCommandExecute(selectedItem));

            SelectedPublisherCommand = new Command<Category>(async (Category selectedPublisher) =>
                await SelectedPublisherCommandExecute(selectedPublisher));

            ShareCommand = new Command(async () => await ShareCommandExecute());
        }

        /// <summary>
        /// IsBusy stays true after this returns; only Load sets it back to false.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetAuthorDetailAsync(header.Id);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            // The name set by Initialize may differ from the one in the fetched detail, and the
            // title is reassigned only when they differ.
            if (preloadData.Name != Title)
            {
                Title = preloadData.Name;
            }

            Groups = SetAuthorGroups(preloadData);
            url = preloadData.Url;

            preloadData = null;
            IsBusy = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorDetail }
            };

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        /// <summary>
        /// Opens the full list for a section. The header's Id is the WebApiId value written by
        /// SetAuthorGroups, so the section decides the target screen. New-release and publisher
        /// sections fall to the default case and open nothing. The gallery section carries the
        /// DedicationsFromAuthor id, so its see-more opens the dedications list.
        /// </summary>
        private async Task SeeMoreCommandExecute(CollectionHeader selectedHeader)
        {
            if (selectedHeader == null)
            {
                return;
            }

            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                switch ((CommonEnums.WebApiId)selectedHeader.Id)
                {
                    case CommonEnums.WebApiId.OwnedComicsFromAuthor:
                        await NavigationService.PushAsync<AuthorComicsViewModel>((vm) =>
                        {
                            vm.Initialize(header);
                        });
                        break;
                    case CommonEnums.WebApiId.DedicationsFromAuthor:
                        await NavigationService.PushAsync<AuthorDedicationsViewModel>((vm) =>
                        {
                            vm.Initialize(header);
                        });
                        break;
                    case CommonEnums.WebApiId.AllReleasesFromAuthor:
                        await NavigationService.PushAsync<AuthorEditionsViewModel>((vm) =>
                        {
                            vm.Initialize(header);
                        });
                        break;
                    default:
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Routes a tapped item by its TypeId. Series and comics open their detail pages with
        /// ForceLoad set. A publisher item opens this author's editions from a publisher built from
        /// the item's Id and Title. A gallery item opens the large image full screen only after the
        /// consent check for its Pegi value.
        /// </summary>
        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                        {
                            vm.SerieHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                        {
                            vm.ComicHeader = selectedItem.CloneComic();
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Publisher:
                        await NavigationService.PushAsync<AuthorPublisherEditionsViewModel>((vm) =>
                            vm.Initialize(header, new Publisher { Id = selectedItem.Id, Name = selectedItem.Title }));
                        break;
                    case CollectionItemType.Gallery:
                        await RequestSensitiveContentConsent(
                            selectedItem.Pegi,
                            async () => await NavigationService.PushModalAsync<CoverFullScreenViewModel>((vm) =>
                            {
                                vm.ImageUrl = Helpers.ImageHelper.ToAbsoluteImageUrl(
                                    selectedItem.Image,
                                    CommonEnums.ImageType.GalleryLarge);
                                vm.ShowInfo = true;
                            }));
                        break;
                    default:
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same target as a Publisher item in SelectedItemCommandExecute, but the publisher is
        /// built from a Category's Id and Name.
        /// </summary>
        private async Task SelectedPublisherCommandExecute(Category publisher)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<AuthorPublisherEditionsViewModel>((vm) =>
                    vm.Initialize(header, new Publisher { Id = publisher.Id, Name = publisher.Name }));

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Shares the author's web link, built as SELRITRO_WEB plus url, together with the screen
        /// title. It logs a share event only after the awaited share request returns.
        /// </summary>
        private async Task ShareCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = CommonSettings.SELRITRO_WEB + url,
                    Title = Title
                });

                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Author }
                };

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, parameters);

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Builds the sections in a fixed order: new releases, owned comics, publishers, all
        /// editions, gallery. A section is added only when its part of the detail is not null, so
        /// an author with no owned-comics data simply has no such section. Each header's Id is the
        /// WebApiId that SeeMoreCommandExecute switches on, and the items are put into new lists.
        /// </summary>
        private List<CollectionHeader> SetAuthorGroups(AuthorDetail detail)
        {
            List<CollectionHeader> result = new List<CollectionHeader>();

            if (detail.NewReleases != null)
            {
                var newReleasesHeader = new CollectionHeader
                {
                    Id = (int)CommonEnums.WebApiId.NewReleasesFromAuthor,
                    Name = Strings.Strings.NewReleases,
                    SummaryItems = new List<CollectionItem>(detail.NewReleases.Items),
                    HighLightContent = detail.NewReleases.Highlight
                };
                result.Add(newReleasesHeader);
            }

            if (detail.OwnedComics != null)
            {
                // The owned-comics title uses the singular string when Count is 1 and otherwise
                // formats the plural string with the count. For example, Count 3 gives
                // YouHaveAuthorComics with 3 filled in, and a Count of 0 also takes the plural
                // path.
                var comicsHeader = new CollectionHeader
                {
                    Id = (int)CommonEnums.WebApiId.OwnedComicsFromAuthor,
                    SummaryItems = new List<CollectionItem>(detail.OwnedComics.Items),
                    Name = detail.OwnedComics.Count == 1 ? Strings.Strings.YouHaveAuthorComic : String.Format(Strings.Strings.YouHaveAuthorComics, detail.OwnedComics.Count),
                    HighLightContent = detail.OwnedComics.Highlight
                };
                result.Add(comicsHeader);
            }

            if (detail.Publishers != null)
            {
                var publishersHeader = new CollectionHeader
                {
                    Id = (int)CommonEnums.WebApiId.PublishersFromAuthor,
                    Name = Strings.Strings.ByPublisher,
                    SummaryItems = new List<CollectionItem>(detail.Publishers.Items)
                };
                result.Add(publishersHeader);
            }

            if (detail.AllEditions != null)
            {
                var allReleaseHeader = new CollectionHeader
                {
                    Id = (int)CommonEnums.WebApiId.AllReleasesFromAuthor,
                    Name = Strings.Strings.AllPublications,
                    SummaryItems = new List<CollectionItem>(detail.AllEditions.Items),
                    HighLightContent = detail.AllEditions.Highlight
                };
                result.Add(allReleaseHeader);
            }

            if (detail.Gallery != null)
            {
                // Gallery photos are rebuilt as CollectionItems with TypeId Gallery so that a tap
                // reaches the full-screen branch of SelectedItemCommandExecute, and Pegi is
                // carried over for its consent check.
                List<CollectionItem> galleryItems = new List<CollectionItem>();
                foreach (var item in detail.Gallery.Items)
                {
                    galleryItems.Add(new CollectionItem
                    {
                        TypeId = (int)CollectionItemType.Gallery,
                        Id = item.Id,
                        Image = item.Photo,
                        Pegi = item.Pegi
                    });
                }

                var galleryHeader = new CollectionHeader
                {
                    Id = (int)CommonEnums.WebApiId.DedicationsFromAuthor,
                    Name = Strings.Strings.AuthorGallery,
                    SummaryItems = galleryItems
                };
                result.Add(galleryHeader);
            }

            return result;
        }
    }
}
