/*
 * Builds the label/value rows shown for one comic from a ComicDetail; Initialize must run before
 * ComicInfo is read, because ComicInfo starts out null.
 */
namespace Selritro.Core.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.CommonFunctions;
    using Helpers;
    using Selritro.Core.Models;
    using Selritro.Core.Strings;
    using ViewModel.Base;
    using Xamarin.Forms;

    public class ComicInfoViewModel : ViewModelBase
    {
        public ComicInfoViewModel() : base()
        {
        }

        public ComicInfo ComicInfo { get; private set; }

        #region Methods

        /// <summary>
        /// Each Features entry is a two-item list, label first and value second. The publisher row
        /// is always added first, and the other rows follow in a fixed order only when their data
        /// exists. For example, a comic with no edition text, a release date and two barcodes
        /// yields three rows: publisher, date, and both ISBNs joined with ", ".
        /// </summary>
        public void Initialize(ComicDetail comic)
        {
            ComicInfo = new ComicInfo
            {
                Title = comic.FullTitle,
                Story = comic.Summary,
                Features = new List<List<string>>()
            };

            ComicInfo.Features.Add(new List<string> { Strings.Publisher, comic.Publisher.Name });

            if (!string.IsNullOrEmpty(comic.AboutEdition))
            {
                ComicInfo.Features.Add(new List<string> { Strings.AboutEdition, comic.AboutEdition });
            }

            if (comic.PubDate.HasValue) 
            {
                ComicInfo.Features.Add(new List<string> { Strings.PubDate, DateHelper.FriendlyReleaseDate(comic.PubDate.Value, true) });
            }
                        
            if (comic.Barcodes.Count > 0) 
            {
                ComicInfo.Features.Add(new List<string> { 
                    Strings.Isbns, 
                    string.Join(", ", comic.Barcodes.Select(i => CommonFunctions.GetFormattedIsbn(i))) });
            }
        }

        #endregion
    }
}
