/*
 * Numeric identifiers grouped into blocks by explicit starting values; each member without a value
 * is one more than the previous, so AllWanted is 5001 and VerifyEmailInformation 7003. Declaration
 * order is not numeric order, as AllUserLists (600) comes after 5001.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum WebApiId
    {
        AllComicsFromMyCollection=100,
        AllUnreadComicsFromMyCollection,
        AllMyCollections=200,
        AllMyCollectionsInProgress,
        AllMyCollectionsToComplete,
        AllMyDedications=300,
        AllUserCollection=500,
        AllUserWanted,
        AllReleasesFromAuthor=4000,
        NewReleasesFromAuthor,
        OwnedComicsFromAuthor,
        PublishersFromAuthor,
        DedicationsFromAuthor,
        AllMyNews=5000,
        AllWanted,
        AllUserLists=600,
        HighlightedBanner=7000,
        FiftyPercentOffComic,
        CurrentReadingList,
        VerifyEmailInformation,
        MonthlyReadComics=8000
    }
}
