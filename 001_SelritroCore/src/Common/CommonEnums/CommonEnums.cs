/*
 * Enumerations shared across the app for pages, tabs, validation results, payment and box states,
 * list and content kinds, dialogs and layout options. Some enums set explicit numbers, which
 * matter wherever values are stored, cast from integers or combined. The others count up from
 * zero.
 */
namespace Selritro.Core.Common.CommonEnums
{
    /// <summary>
    /// Numbering starts at 1, so default(AppPages), which is 0, names no page.
    /// </summary>
    public enum AppPages
    {
        Discover = 1,
        ComicLibrary = 2,
        Wanted = 3,
        News = 4,
        Comic = 5,
        Collection = 6,
        UserProfile = 7,
        MyNews = 8,
        Gallery = 9,
        Url = 10,
        Lists = 11,
        ListDetail = 12,
        ListComments = 13,
        Subscription = 14,
        ReadingList = 15,
        Raffles = 16,
        Activity = 17,
        Publisher = 18,
        FollowRequests = 19,
        ReadingStatistics = 20,
        Box = 21,
        Author = 22,
        CreateAccount = 23,
        Search = 24
    }

    public enum DiscoverTabs
    {
        Home,
        Notifications
    }

    /// <summary>
    /// Codes are spread out (0, 500, 1000, 1500, 2000, 2001). A value not listed here can still be
    /// held after a cast from an integer.
    /// </summary>
    public enum ApiErrorCode
    {
        Unknown = 0,
        ComicNotInEdition = 500,
        UserDoesntOwnEdition = 1000,
        UserNameCantBeEmpty = 1500,
        ListTitleInvalidCharacters = 2000,
        ListHasNoComics = 2001
    }

    public enum LoginResponse
    {
        Succeed,
        Invalid,
        ServerError,
        ServerUnavailable
    }

    public enum DateReadAt
    {
        ThisMonth = 0,
        PastMonth,
        Unknown,
        Custom
    }

    public enum CollectionComics
    {
    	All = 0,
    	Owned,
    	Missing
    }

    public enum MyCollectionSectionType
    {
    	Comics = 0,
    	Search,
    	Collections,
        Charts,
        ChartsEvolution,
        ChartsPurchases,
        ChartsDistribution,
        ReadingList,
        ReadingListAllRead,
        ReadingListBasic,
        ReadingStatistics,
        Gallery,
        BasicBanner
    }

    public enum DeviceOrientations
    {
    	Undefined = 0,
    	Landscape,
    	Portrait
    }

    /// <summary>
    /// UnknownComicGrade is -1 so that Bad is 0 and the grades rise with their number up to
    /// NewNotUsed at 8. CommonFunctions gives every member a localized name, but its abbreviation
    /// lookup has no case for UnknownComicGrade and returns an empty string for it.
    /// </summary>
    public enum ComicGrades
    {
    	UnknownComicGrade = -1,
    	Bad = 0,
    	Passable,
    	Good,
    	VeryGood,
    	AlmosPerfect,
    	Perfect,
    	AlmosNew,
    	New,
    	NewNotUsed
    }

    /// <summary>
    /// Value 1 is unassigned. CommonFunctions.GetListTypeName returns an empty string for any value
    /// other than the three listed.
    /// </summary>
    public enum ListType
    {
        Personal = 0,
        Crossover = 2,
        ReadingGuide = 3
    }

    public enum ListFilter
    {
        All = 0,
        Owned,
        Wanted,
        Readed, 
        Missing
    }

    public enum ListOrder
    {
        Ascending = 0,
        Descending
    }

    public enum EmailValidation
    {
        Available = 0,
        Empty,
        WrongFormat,
        InUse
    }

    public enum NameValidation
    {
        Valid = 0,
        Empty,
        InvalidCharacters,
        WrongLength
    }

    public enum NicknameValidation
    {
        Available = 0,
        Empty,
        InvalidCharacters,
        WrongLength,
        InUse
    }

    public enum EditMyComicOption
    {
        TakePhoto = 0,
        ChoosePhoto
    }

    public enum ImageType
    {
        Small = 0,
        Medium,
        Large,
        Avatar,
        Thumbnail,
        GalleryThumb,
        GalleryMedium,
        GalleryLarge
    }

    /// <summary>
    /// The values combine as bits: OKCancel is OK | Cancel (1 | 2 = 3), and YesNo is Yes | No (4 |
    /// 8 = 12).
    /// </summary>
    public enum MessageBoxButton
    {
        OK = 1,
        Cancel = 2,
        OKCancel = 3,
        Yes = 4,
        No = 8,
        YesNo = 12
    }

    /// <summary>
    /// Yes and No are 6 and 7 here, not the 4 and 8 of MessageBoxButton, so a result cannot be
    /// compared directly with a button value.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public enum ColorMode
    {
        Light = 0,
        Dark
    }

    public enum OpacityStatus
    {
        Transparent = 0,
        Opaque
    }

    public enum OwnerList
    {
        Comic = 0,
        Serie,
        Edition,
        LikesList
    }

    /// <summary>
    /// Only 1 and 3 are defined, so 0 and 2 name no mode.
    /// </summary>
    public enum PaymentMode
    {
        Paypal = 1,
        Stripe = 3
    }

    public enum PaymentStatus
    {
        Failure = 0,
        Success,
        AuthenticationRequested
    }

    public enum PaymentType
    {
        Default = 0,
        Visa,
        MasterCard,
        AmericanExpress,
        Paypal
    }

    /// <summary>
    /// The failure states start at 100, giving ErrorPayment 101 and ErrorStock 102, apart from the
    /// progress states 0 to 3.
    /// </summary>
    public enum BoxStatus
    {
        Active = 0,
        Closed,
        ReadyForPayment,
        Finished,
        Discarted = 100,
        ErrorPayment,
        ErrorStock
    }

    /// <summary>
    /// Unknown is -1, so AddComic is 0 and ComicReaded is 6.
    /// </summary>
    public enum ActivityType
    {
        Unknown = -1,
        AddComic = 0,
        WantComic,
        Gallery,
        OnSaleShop,
        CreateList,
        WantCollection,
        ComicReaded
    }

    public enum ActivityPosition
    {
        First = 0,
        Middle,
        Last
    }

    public enum AdType
    {
        Banner = 0,
        LargeBanner,
        SmartBanner,
        MediumRectangle
    }

    public enum AuthorWork
    {
        Script = 0,
        Pencils,
        Ink,
        Color
    }

    public enum ApiSeriesRate
    {
        Default = 0,
        Drawing,
        Script,
        Publishing
    }

    public enum BoxSummaryStatus
    {
        NotCreated = 0,
        Active,
        Ready,
        ErrorPayment
    }

    public enum GlobalBoxStatus
    {
        Inactive = 0,
        Active,
        Empty
    }

    public enum MyBoxContentStatus
    {
        Unknown = 0,
        Create,
        Active,
        Closed,
        Empty
    }

    public enum BoxCreationStep
    {
        Landing = 0,
        Collections,
        Address,
        Shipping,
        Payment
    }

    public enum BoxUserEditionStatus
    {
        NotAvailable = 0,
        AvailableBoxMissing,
        Available,
        InUserBox
    }

    public enum BoxEditions
    {
        All,
        Owned,
        Wanted,
        New
    }

    public enum BoxDialogMenu
    {
        Default,
        BoxItem,
        BoxSetup
    }

    public enum BoxItemStatus
    {
        Active = 0,
        Paused
    }

    public enum MyCollectionWidgetAccessory
    {
        None = 0,
        ViewMore,
        ProIcon
    }

    public enum FriendLists
    {
        Following,
        Followers
    }

    /// <summary>
    /// User is 5 and List is set to 7, so 6 is skipped.
    /// </summary>
    public enum ContentType
    {
        Collection,
        Comic,
        Gallery,
        Publisher,
        Author,
        User,
        List = 7
    }

    /// <summary>
    /// Numbering starts at 1100, so New is 1102 and Friends is 1105.
    /// </summary>
    public enum ListsCategory
    {
        PopularMonth = 1100,
        PopularAll,
        New,
        ReadingGuide,
        Crossover,
        Friends
    }

    /// <summary>
    /// GET starts at 1, giving POST 2, PUT 3 and DELETE 4. Zero is not a member.
    /// </summary>
    public enum HttpOperationMode
    {
        GET = 1,
        POST,
        PUT,
        DELETE
    }

    public enum EntryKeyboardType
    {
        OnlyNumbers = 0
    }

    public enum NavBarBackIcon
    {
        Back = 0,
        Close,
        Menu
    }

    public enum NavBarMode
    {
        Full = 0,
        Lite
    }

    /// <summary>
    /// Outcome of a barcode search, compared with its match count: a single match opens its own
    /// page, so no results page follows.
    /// </summary>
    public enum SearchResults
    {
        OWN = 1
    }
}
