/*
 * Classifies search history entries by source, with explicit values 0 to 3.
 */
namespace Selritro.Core.Services
{
    public enum SearchHistoryType
    {
        Search = 0,
        MyCollectionComic = 1,
        MyCollectionAuthor = 2,
        MyCollectionPublisher = 3,
    }
}
