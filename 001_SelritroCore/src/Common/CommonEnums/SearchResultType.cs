/*
 * Search result kinds with gaps in numbering: Edition 0, Comic 1, User 3, List 7.
 */
using System.Collections.Generic;

namespace Selritro.Core.Common.CommonEnums
{
    public enum SearchResultType
    {
        Edition,
        Comic,
        User=3,
        List=7
    }
}
