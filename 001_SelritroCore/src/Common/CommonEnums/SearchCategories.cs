/*
 * Search categories numbered 0 to 2: comics, users and lists.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SearchCategories
    {
        Comics,
        Users,
        Lists
    }
}
