/*
 * Collection sources with a gap: Discover 0, ComicNews 1, PublisherNews 3, ReadComics 4.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum TypeGenericCollectionSource
    {
        Discover,
        ComicNews,
        PublisherNews=3,
        ReadComics
    }
}
