/*
 * Builds Xamarin.Forms pages and pairs each with its view model by switching on simple type names.
 * CreateFromViewModel starts from a view-model type and gets an instance from
 * InstanstiateViewModel: the shared DependencyService object for listed names, or a new object
 * otherwise. It clears that instance, lets the caller configure it, and hands it to
 * InstantiatePage, which maps the view-model name to a page constructor. CreateFromView goes the
 * other way, for the two pages that borrow another screen's view model. A type missing from the
 * matching switch yields a null page, not an error.
 */
using System;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Popups;
using Xamarin.Forms;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Services;

namespace Selritro.Core
{
    /// <summary>
    /// Stateless: every member is static and no fields are kept, so any state carried between calls
    /// lives in the DependencyService instances it fetches.
    /// </summary>
    public class PageFactory
    {
        #region Polymorphic initialization

        /// <summary>
        /// T must be a class that implements IViewModel and has a public parameterless constructor;
        /// the new() constraint applies even to names served from DependencyService, because the
        /// fallback branch calls new T(). Returns null when no page case matches T's name. Example:
        /// CreateFromViewModel&lt;LoginViewModel&gt;(vm =&gt; ...) resolves the shared
        /// LoginViewModel, clears it, runs the lambda on it and returns new LoginView(vm).
        /// </summary>
        public static Page CreateFromViewModel<T>(Action<T> initialize = null) where T : class, IViewModel, new()
        {
            // The same Type object drives both the view-model switch and the page switch, so both
            // key on one simple name.
            Type viewModelType = typeof(T);
            T viewModel = InstanstiateViewModel<T>(viewModelType);
            // A shared instance is the same object earlier pages received. This step therefore
            // runs on every call, and before initialize, so it cannot undo the caller's setup.
            viewModel.ClearBindingContext();

            // initialize is optional; without it the view model reaches the page exactly as
            // resolved and cleared.
            if (initialize != null)
            {
                initialize(viewModel);
            }

            // The page case must use the same simple name as the view-model type; otherwise the
            // view model is built and configured but the result is null.
            return InstantiatePage(viewModelType, viewModel);
        }

        /// <summary>
        /// For page types whose view model is chosen by the page, not by a type argument. Unlike
        /// CreateFromViewModel, it neither clears the view model nor takes an initialize callback.
        /// Any page type other than the two handled yields null for both the view model and the
        /// page.
        /// </summary>
        public static Page CreateFromView<T>() where T : Page
        {
            Type viewType = typeof(T);

            // For AddAPlaceView this is the same shared EditMyComicViewModel that
            // CreateFromViewModel<EditMyComicViewModel> serves, so both pages act on one object.
            IViewModel viewModel = InstantiateViewModel(viewType);
            return InstantiatePage<T>(viewModel);
        }

        #endregion

        #region MV Instantiator

        /// <summary>
        /// Decides whether a view model is shared or fresh. Names in the case group are resolved
        /// with DependencyService.Get&lt;T&gt;(), which by default returns one global instance per
        /// type, so navigating to such a screen again reuses the same object and its state. Every
        /// other name falls through to new T(). Each name in the shared group also has a page case
        /// in InstantiatePage.
        /// </summary>
        private static T InstanstiateViewModel<T>(Type viewModelType) where T : class, IViewModel, new()
        {
            T viewModel = null;

            // Type.Name is the simple name without namespace, and nameof yields the same simple
            // name, so the cases compile against the real types, yet a different type with the
            // same simple name would match too.
            switch (viewModelType.Name)
            {
                case nameof(ActivityViewModel):
                case nameof(AddBoxEditionViewModel):
                case nameof(AddBoxSeriePopupViewModel):
                case nameof(AddComicToListViewModel):
                case nameof(AuthorLanguagesViewModel):
                case nameof(BoxAnnouncementPopupViewModel):
                case nameof(BoxCreatedPopupViewModel):
                case nameof(BoxPaymentMethodViewModel):
                case nameof(BoxPaymentErrorPopupViewModel):
                case nameof(BoxOrderDetailViewModel):
                case nameof(BuyComicViewModel):
                case nameof(CollectFromViewModel):
                case nameof(MyCollectionViewModel):
                case nameof(ComicMyCollectionViewModel):
                case nameof(ComicNewsViewModel):
                case nameof(CoverFullScreenViewModel):
                case nameof(CreateNewListViewModel):
                case nameof(DiscoverViewModel):
                case nameof(EditLargeTextViewModel):
                case nameof(EditListViewModel):
                case nameof(EditMyComicViewModel):
                case nameof(EditProfileViewModel):
                case nameof(EditReadingObjectiveViewModel):
                case nameof(GenericPopupViewModel):
                case nameof(ListDetailViewModel):
                case nameof(ListsViewModel):
                case nameof(LoginViewModel):
                case nameof(MarkReadViewModel):
                case nameof(MyBoxViewModel):
                case nameof(MyBoxSettingsViewModel):
                case nameof(MyCollectionsViewModel):
                case nameof(MyDedicationsViewModel):
                case nameof(StartupViewModel):
                case nameof(ProPopupViewModel):
                case nameof(AdsConsentPopupViewModel):
                case nameof(RafflesViewModel):
                case nameof(ReadingListPendingViewModel):
                case nameof(ReadingListViewModel):
                case nameof(RegisterViewModel):
                case nameof(RestorePasswordViewModel):
                case nameof(SearchResultViewModel):
                case nameof(SearchViewModel):
                case nameof(ScaAuthenticationViewModel):
                case nameof(SubscriptionViewModel):
                case nameof(UpdateBoxAddressViewModel):
                case nameof(UpdateBoxPaymentViewModel):
                case nameof(UpdateBoxShippingViewModel):
                case nameof(UploadPhotoViewModel):
                    // The result is the shared instance, not a copy, so anything set on it stays
                    // for the next caller.
                    viewModel = DependencyService.Get<T>();
                    break;
                
                default:
                    // Example: ActivityDetailViewModel is not listed above, so each
                    // CreateFromViewModel<ActivityDetailViewModel>() call gets a new object with
                    // no state from earlier visits.
                    viewModel = new T();
                    break;
            }

            return viewModel;
        }

        /// <summary>
        /// Page-keyed counterpart used by CreateFromView. It has no default branch, so unlisted
        /// page types return null.
        /// </summary>
        private static IViewModel InstantiateViewModel(Type pageType)
        {
            IViewModel viewModel = null;

            switch (pageType.Name)
            {
                case nameof(AddAPlaceView):
                    viewModel = DependencyService.Get<EditMyComicViewModel>();
                    break;
                // SearchFilterView gets the shared SearchResultViewModel, the same object
                // SearchResultView receives, so both pages act on one view-model object.
                case nameof(SearchFilterView):
                    viewModel = DependencyService.Get<SearchResultViewModel>();
                    break;
            }

            return viewModel;
        }

        /// <summary>
        /// Maps a view-model type name to its page, passing the view model to the page constructor
        /// as IViewModel. There is no default branch: a name with no case returns null, which
        /// CreateFromViewModel passes straight back. This list is wider than the shared group in
        /// InstanstiateViewModel; names that appear only here get a fresh view model on each call.
        /// </summary>
        private static Page InstantiatePage(Type viewModelType, IViewModel viewModel)
        {
            Page view = null;

            switch (viewModelType.Name)
            {
                case nameof(ActivityViewModel):
                    view = new ActivityView(viewModel);
                    break;
                case nameof(AddBoxEditionViewModel):
                    view = new AddBoxEditionView(viewModel);
                    break;
                case nameof(ActivityDetailViewModel):
                    view = new ActivityDetailView(viewModel);
                    break;
                case nameof(AddBoxSeriePopupViewModel):
                    view = new AddBoxSeriePopupView(viewModel);
                    break;
                case nameof(AddComicToListViewModel):
                    view = new AddComicToListView(viewModel);
                    break;
                case nameof(AuthorComicsViewModel):
                    view = new AuthorComicsView(viewModel);
                    break;
                    case nameof(AuthorDedicationsViewModel):
                    view = new AuthorDedicationsView(viewModel);
                    break;
                case nameof(AuthorDetailViewModel):
                    view = new AuthorDetailView(viewModel);
                    break;
                case nameof(AuthorEditionComicsViewModel):
                    view = new AuthorEditionComicsView(viewModel);
                    break;
                case nameof(AuthorEditionsViewModel):
                    view = new AuthorEditionsView(viewModel);
                    break;
                case nameof(AuthorLanguagesViewModel):
                    view = new AuthorLanguagesView(viewModel);
                    break;
                case nameof(AuthorListViewModel):
                    view = new AuthorListView(viewModel);
                    break;
                case nameof(AuthorPublisherEditionsViewModel):
                    view = new AuthorPublisherEditionsView(viewModel);
                    break;
                case nameof(BlockedUsersViewModel):
                    view = new BlockedUsersView(viewModel);
                    break;
                case nameof(BoxAnnouncementPopupViewModel):
                    view = new BoxAnnouncementPopupView(viewModel);
                    break;
                case nameof(BoxCreatedPopupViewModel):
                    view = new BoxCreatedPopupView(viewModel);
                    break;
                case nameof(BoxPaymentErrorPopupViewModel):
                    view = new BoxPaymentErrorPopupView(viewModel);
                    break;
                case nameof(BoxPaymentMethodViewModel):
                    view = new BoxPaymentMethodView(viewModel);
                    break;
                case nameof(BoxOrderDetailViewModel):
                    view = new BoxOrderDetailView(viewModel);
                    break;
                case nameof(BuyComicViewModel):
                    view = new BuyComicView(viewModel);
                    break;
                case nameof(CategorizedListsViewModel):
                    view = new CategorizedListsView(viewModel);
                    break;
                case nameof(ComicInfoViewModel):
                    view = new ComicInfoView(viewModel);
                    break;
                // MyCollectionViewModel is shared, while the filter, search-selector and
                // search-options view models that follow are created fresh, so only the first
                // keeps its state between visits.
                case nameof(MyCollectionViewModel):
                    view = new MyCollectionView(viewModel);
                    break;
                case nameof(MyCollectionFilterViewModel):
                    view = new MyCollectionFilterView(viewModel);
                    break;
                case nameof(MyCollectionSearchSelectorViewModel):
                    view = new MyCollectionSearchSelectorView(viewModel);
                    break;
                case nameof(MyCollectionSearchOptionsViewModel):
                    view = new MyCollectionSearchOptionsView(viewModel);
                    break;
                case nameof(ComicListsViewModel):
                    view = new ComicListsView(viewModel);
                    break;
                case nameof(ComicMyCollectionViewModel):
                    view = new ComicMyCollectionView(viewModel);
                    break;
                case nameof(ComicNewsViewModel):
                    view = new ComicNewsView(viewModel);
                    break;
                case nameof(ComicReviewsViewModel):
                    view = new ComicReviewsView(viewModel);
                    break;
                case nameof(CollectFromViewModel):
                    view = new CollectFromView(viewModel);
                    break;
                case nameof(ComicDetailViewModel):
                    view = new ComicDetailView(viewModel);
                    break;
                case nameof(CoverFullScreenViewModel):
                    view = new CoverFullScreenView(viewModel);
                    break;
                case nameof(CreateNewListViewModel):
                    view = new CreateNewListView(viewModel);
                    break;
                case nameof(DiscoverViewModel):
                    view = new DiscoverView(viewModel);
                    break;
                case nameof(EditLargeTextViewModel):
                    view = new EditLargeTextView(viewModel);
                    break;
                case nameof(EditListComicsViewModel):
                    view = new EditListComicsView(viewModel);
                    break;
                case nameof(EditListViewModel):
                    view = new EditListView(viewModel);
                    break;
                case nameof(EditMyComicViewModel):
                    view = new EditMyComicView(viewModel);
                    break;
                case nameof(EditProfileViewModel):
                    view = new EditProfileView(viewModel);
                    break;
                case nameof(EditReadingObjectiveViewModel):
                    view = new EditReadingObjectiveView(viewModel);
                    break;
                case nameof(ExternalReviewsViewModel):
                    view = new ExternalReviewsView(viewModel);
                    break;
                case nameof(FollowRequestsViewModel):
                    view = new FollowRequestsView(viewModel);
                    break;
                case nameof(GenericCollectionItemListViewModel):
                    view = new GenericCollectionItemListView(viewModel);
                    break;
                case nameof(GenericPopupViewModel):
                    view = new GenericPopupView(viewModel);
                    break;
                case nameof(ListCommentsViewModel):
                    view = new ListCommentsView(viewModel);
                    break;
                case nameof(ListDetailViewModel):
                    view = new ListDetailView(viewModel);
                    break;
                case nameof(ListsViewModel):
                    view = new ListsView(viewModel);
                    break;
                case nameof(LoginViewModel):
                    view = new LoginView(viewModel);
                    break;
                case nameof(MarkReadViewModel):
                    view = new MarkReadView(viewModel);
                    break;
                case nameof(MyBoxViewModel):
                    view = new MyBoxView(viewModel);
                    break;
                case nameof(MyBoxSettingsViewModel):
                    view = new MyBoxSettingsView(viewModel);
                    break;
                case nameof(MyCollectionsViewModel):
                    view = new MyCollectionsView(viewModel);
                    break;
                case nameof(MyDedicationsViewModel):
                    view = new MyDedicationsView(viewModel);
                    break;
                case nameof(MySerieComicsCollectionViewModel):
                    view = new MySerieComicsCollectionView(viewModel);
                    break;
                case nameof(OwnersListViewModel):
                    view = new OwnersListView(viewModel);
                    break;
                case nameof(ProPopupViewModel):
                    view = new ProPopupView(viewModel);
                    break;
                case nameof(AdsConsentPopupViewModel):
                    view = new AdsConsentPopupView(viewModel);
                    break;
                case nameof(PublisherSeriesViewModel):
                    view = new PublisherSeriesView(viewModel);
                    break;
                case nameof(PublisherViewModel):
                    view = new PublisherView(viewModel);
                    break;
                case nameof(RafflesViewModel):
                    view = new RafflesView(viewModel);
                    break;
                case nameof(RateSeriesViewModel):
                    view = new RateSeriesView(viewModel);
                    break;
                case nameof(ReadingListPendingViewModel):
                    view = new ReadingListPendingView(viewModel);
                    break;
                case nameof(ReadingListViewModel):
                    view = new ReadingListView(viewModel);
                    break;
                case nameof(ReadingProgressViewModel):
                    view = new ReadingProgressView(viewModel);
                    break;
                case nameof(ReadingStatisticsViewModel):
                    view = new ReadingStatisticsView(viewModel);
                    break;
                case nameof(RegisterViewModel):
                    view = new RegisterView(viewModel);
                    break;
                case nameof(RestorePasswordViewModel):
                    view = new RestorePasswordView(viewModel);
                    break;
                case nameof(ReviewsViewModel):
                    view = new ReviewsView(viewModel);
                    break;
                case nameof(ScaAuthenticationViewModel):
                    view = new ScaAuthenticationView(viewModel);
                    break;
                // Because SearchResultViewModel is in the shared group, this page and
                // SearchFilterView, built through CreateFromView, work on the same object.
                case nameof(SearchResultViewModel):
                    view = new SearchResultView(viewModel);
                    break;
                case nameof(SearchViewModel):
                    view = new SearchView(viewModel);
                    break;
                case nameof(SerieDetailViewModel):
                    view = new SerieDetailView(viewModel);
                    break;
                case nameof(SerieInfoViewModel):
                    view = new SerieInfoView(viewModel);
                    break;
                case nameof(SettingsViewModel):
                    view = new SettingsView(viewModel);
                    break;
                case nameof(StartupViewModel):
                    view = new StartupView(viewModel);
                    break;
                case nameof(SubscriptionViewModel):
                    view = new SubscriptionView(viewModel);
                    break;
                case nameof(UpdateBoxAddressViewModel):
                    view = new UpdateBoxAddressView(viewModel);
                    break;
                case nameof(UpdateBoxPaymentViewModel):
                    view = new UpdateBoxPaymentView(viewModel);
                    break;
                case nameof(UpdateBoxShippingViewModel):
                    view = new UpdateBoxShippingView(viewModel);
                    break;
                case nameof(UploadPhotoViewModel):
                    view = new UploadPhotoView(viewModel);
                    break;
                case nameof(UserFollowingViewModel):
                    view = new UserFollowingView(viewModel);
                    break;
                case nameof(UserListsViewModel):
                    view = new UserListsView(viewModel);
                    break;
                case nameof(UserProfileCollectionViewModel):
                    view = new UserProfileCollectionView(viewModel);
                    break;
                case nameof(UserProfileComicsViewModel):
                    view = new UserProfileComicsView(viewModel);
                    break;
                case nameof(UserProfileViewModel):
                    view = new UserProfileView(viewModel);
                    break;
                case nameof(WantedViewModel):
                    view = new WantedView(viewModel);
                    break;
                case nameof(DeleteAccountViewModel):
                    view = new DeleteAccountView(viewModel);
                    break;
            }

            // Null when no case matched; the caller receives it unchanged.
            return view;
        }

        /// <summary>
        /// Builds the page named by T for CreateFromView. It handles the same two page types as
        /// InstantiateViewModel, so for a given T the view model and the page are either both set
        /// or both null.
        /// </summary>
        private static Page InstantiatePage<T>(IViewModel viewModel) where T : Page
        {
            Page view = null;

            switch (typeof(T).Name)
            {
                case nameof(AddAPlaceView):
                    view = new AddAPlaceView(viewModel);
                    break;
                case nameof(SearchFilterView):
                    view = new SearchFilterView(viewModel);
                    break;
            }

            return view;
        }

        #endregion
    }
}
