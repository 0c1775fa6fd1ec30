/*
 * User list kinds: Created (0) and Favorite (1).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum UserLists
    {
        Created,
        Favorite
    }
}
