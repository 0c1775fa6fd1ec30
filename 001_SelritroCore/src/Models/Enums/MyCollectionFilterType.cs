/*
 * Filter criteria keys, numbered 0 to 11, that IMyCollectionFilter methods take to address a
 * single criterion.
 */
namespace Selritro.Core.Models.Enums
{
    public enum MyCollectionFilterType
    {
        OrderBy,
        Title,
        Author,
        Publisher,
        Grade,
        Place,
        Notes,
        ReadStatus,
        Rate,
        Review,
        EditionStatus,
        EditionVisibility
    }
}
