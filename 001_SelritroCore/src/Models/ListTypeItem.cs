/*
 * Pairs a list type enum value with a display name, and carries no JSON mappings.
 */
using Selritro.Core.Common;

namespace Selritro.Core.Models
{
    public class ListTypeItem
    {
        #region Model properties

        public CommonEnums.ListType Type { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
