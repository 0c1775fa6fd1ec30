/*
 * Item kinds numbered 0 to 5 in order, then List set explicitly to 7.
 */
using System.Collections.Generic;

namespace Selritro.Core.Models.Enums
{
    public enum CollectionItemType
    {
        Collection,
        Comic,
        Gallery,
        Publisher,
        Author,
        User,
        List=7
    }
}
