/*
 * Defines the fixed names sent to Firebase Analytics: event names, parameter keys, and the values
 * those parameters carry for screens, shared items, subscription periods and list categories. Each
 * class is static and each member is a read-only property returning a snake_case literal. Callers
 * pass names such as FirebaseAnalyticsEvents.Scan, as the barcode scanning service does, instead
 * of repeating the string. FirebaseAnalyticsParams holds the parameter keys, and the later value
 * classes are named after those keys.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Selritro.Core.Services
{
    /// <summary>
    /// Event names. The first ten, from "search" to "login", are Firebase's predefined event names,
    /// which Firebase reports recognize; the names from Navigate on are specific to this app.
    /// </summary>
    public static class FirebaseAnalyticsEvents
    {
        /// <summary>
        /// These are static properties rather than const, so they cannot appear in attribute
        /// arguments or switch case labels. Any new name must stay within Firebase's 40-character
        /// limit of letters, digits and underscores.
        /// </summary>
        public static string Search => "search";

        public static string SelectContent => "select_content";

        public static string Share => "share";

        public static string SignUp => "sign_up";

        public static string ViewSearchResults => "view_search_results";

        public static string ViewItemList => "view_item_list";

        public static string ViewItem => "view_item";

        public static string AppOpen => "app_open";

        public static string CampaignDetails => "campaign_details";

        public static string Login => "login";

        public static string Navigate => "navigate";

        public static string AddComic => "add_comic";

        public static string AddSeries => "add_series";

        public static string WantComic => "want_comic";

        public static string WantSeries => "want_series";

        public static string RateComic => "rate_comic";

        public static string RateSeries => "rate_series";

        public static string Scan => "scan";

        public static string VisitExternalReview => "open_external_review";

        public static string FilterNews => "filter_comic_news";

        public static string LikeList => "like_list";

        public static string CommentList => "comment_list";

        /// <summary>
        /// The landing, checkout and complete steps each exist in a plain form and in two variants,
        /// A and B. Every variant has its own event name, so each one's funnel is counted
        /// separately.
        /// </summary>
        public static string SubscriptionLanding => "pro_landing";

        public static string SubscriptionCheckout => "pro_checkout";

        public static string SubscriptionComplete => "pro_complete";

        public static string SubscriptionLandingA => "pro_expanded_buttons_landing";

        public static string SubscriptionCheckoutA => "pro_expanded_buttons_checkout";

        public static string SubscriptionCompleteA => "pro_expanded_buttons_complete";

        public static string SubscriptionLandingB => "pro_lite_buttons_landing";

        public static string SubscriptionCheckoutB => "pro_lite_buttons_checkout";

        public static string SubscriptionCompleteB => "pro_lite_buttons_complete";

        public static string AddToReadingList => "add_reading_list";

        public static string EnterRaffle => "enter_raffle";

        public static string FriendsActivity => "friends_activity";

        public static string CommentActivity => "comment_activity";

        public static string QuickMarkRead => "quick_mark_read";

        public static string AddComicToList => "add_comic_list";

        public static string CreateList => "create_list";

        public static string DeleteList => "delete_list";

        public static string UpdateListInfo => "update_list_info";

        public static string UpdateListComics => "update_list_comics";

        public static string CreateCollection => "create_collection";

        public static string SetReadingObjective => "set_reading_objective";

        public static string SeeListCategory => "see_list_category";
        
    }

    /// <summary>
    /// Parameter keys attached to logged events; "screen_name" is also Firebase's predefined screen
    /// parameter name.
    /// </summary>
    public static class FirebaseAnalyticsParams
    {
        public static string ScreenName => "screen_name";

        public static string SharedItem => "shared_item";
        
        public static string SubscriptionPeriodicity => "pro_periodicity";

        public static string ListCategory => "list_category";
    }

    /// <summary>
    /// Screen identifiers used as parameter values. The value "my_collection" also appears in
    /// FirebaseAnalyticsSharedItems as a separate property with the same text.
    /// </summary>
    public static class FirebaseAnalyticsScreens
    {
        public static string MyCollection => "my_collection";

        public static string MyComics => "my_comics";

        public static string MyCollections => "my_collections";

        public static string MyDedications => "my_dedications";

        public static string MyNews => "my_news";

        public static string MyProfile => "my_profile";

        public static string MyWanted => "my_wanted";

        public static string ComicDetail => "comic_detail";

        public static string ComicLists => "comic_lists";

        public static string ComicOwners => "comic_owners";

        public static string SeriesDetail => "series_detail";

        public static string SerieOwners => "serie_owners";

        public static string UserProfile => "user_profile";

        public static string UserFollowing => "user_following";

        public static string UserLists => "user_lists";

        public static string UserDedications => "user_dedications";

        public static string UserComics => "user_comics";

        public static string UserCollections => "user_collections";

        public static string ComicNews => "comic_news";
        
        public static string ExternalReviewsHome => "external_reviews_home";

        public static string ListsHome => "lists_home";

        public static string ListDetail => "list_detail";

        public static string ListAlsoLiked => "list_also_liked";

        public static string ComicShopList => "comic_shop_list";

        public static string ReadingList => "reading_list";

        public static string Raffles => "raffles";

        public static string Activity => "activity";

        public static string ActivityDetail => "activity_detail";

        public static string Publisher => "publisher";

        public static string PublisherAllSeries => "publisher_all_series";

        public static string PublisherOngoingSeries => "publisher_ongoing_series";

        public static string PublisherNextReleases => "publisher_next_releases";

        public static string PublisherNewSeries => "publisher_new_series";

        public static string PublisherNewOneShots => "publisher_new_oneshots";

        public static string ReadingStatistics => "reading_statistics";

        public static string ReadComicsList => "read_comics_list";

        /// <summary>
        /// The entries from here to the end of the class cover the box and author screens,
        /// following the same snake_case pattern as the rest.
        /// </summary>
        public static string MyBox => "my_box";

        public static string AuthorDetail => "author_detail";

        public static string AuthorOwnedComics => "author_owned_comics";

        public static string AuthorEditionComics => "author_edition_comics";

        public static string AuthorPublisherEditions => "author_publisher_editions";

        public static string AuthorAllReleases => "author_all_releases";

        public static string AuthorDedications => "author_dedications";

        public static string AuthorLanguages => "author_languages";

        public static string AuthorsList => "authors_list";

    }

    /// <summary>
    /// Identifiers for the kind of item being shared, used as parameter values.
    /// </summary>
    public static class FirebaseAnalyticsSharedItems
    {
        public static string Comic => "comic";

        public static string Serie => "serie";

        public static string MyCollection => "my_collection";

        public static string List => "list";

        public static string MyLists => "my_lists";

        public static string Profile => "profile";

        public static string Raffles => "raffles";

        public static string Wanted => "wanted";

        public static string Activity => "activity";

        public static string Publisher => "publisher";

        public static string ReadingStatistics => "reading_statistics";

        public static string MonthReadings => "month_readings";

        public static string Author => "author";
    }

    /// <summary>
    /// Subscription period values, "monthly" and "yearly".
    /// </summary>
    public static class FirebaseAnalyticsSubscriptionPeriodicity
    {
        public static string Monthly => "monthly";

        public static string Yearly => "yearly";
    }

    /// <summary>
    /// Category values for comic lists.
    /// </summary>
    public static class FirebaseAnalyticsListCategories
    {
        public static string New => "new";

        public static string Popular => "popular";

        public static string ReadingGuide => "reading_guide";

        public static string Crossover => "crossover";

        public static string Friends => "friends";
    }
}
