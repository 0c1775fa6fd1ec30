/*
 * Wishlist orderings: Chronological (0) and Alphabetical (1).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum WishlistOrder
    {
        Chronological,
        Alphabetical
    }
}
