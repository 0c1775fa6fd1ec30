using Selritro.Core.Strings;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Publisher result row: the author row's layout with the publisher icon and a constant
    /// "Publisher" caption.
    /// </summary>
    public class SearchResultPublisherViewCell : SearchResultAuthorViewCell
    {
        public SearchResultPublisherViewCell() : base("search_publisher.png", Strings.Strings.Publisher)
        {
        }
    }
}
