/*
 * Suggestion kinds: Search (0) and History (1).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SuggestionType
    {
        Search,
        History
    }
}
