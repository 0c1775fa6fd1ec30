namespace Selritro.Core.Common.CommonEnums
{
    /// <summary>
    /// Which message a Pro upsell popup shows; one member per gated feature, and Default for the
    /// generic upsell layout.
    /// </summary>
    public enum ProPopupMessage
    {
        ReadingList,
        AddAllComics,
        MarkRead,
        AddEntireCollections,
        MyCollectionStatistics,
        MyCollectionFilters,
        Default
    }
}
