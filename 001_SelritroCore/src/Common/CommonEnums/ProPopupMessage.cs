namespace Selritro.Core.Common.CommonEnums
{
    /// <summary>
    /// Which message a Pro upsell popup shows; one member per gated feature.
    /// </summary>
    public enum ProPopupMessage
    {
        ReadingList,
        AddAllComics,
        MarkRead,
        AddEntireCollections,
        MyCollectionStatistics,
        MyCollectionFilters
    }
}
