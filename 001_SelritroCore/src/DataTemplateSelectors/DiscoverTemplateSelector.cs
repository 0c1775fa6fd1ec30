/*
 * Chooses the layout for each section of the discover feed from its CollectionHeader. Four special
 * section Ids (highlighted banner, half-price box, current reading list, email verification
 * notice) get fixed templates whatever their content. Every other section is chosen by its data:
 * no summary items gives EmptyTemplate, items plus highlight content gives HighlightTemplate, and
 * items alone give DefaultTemplate.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class DiscoverTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BannerTemplate { get; set; }
        public DataTemplate BoxTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate HighlightTemplate { get; set; }
        public DataTemplate ReadingListTemplate { get; set; }
        public DataTemplate VerifyEmailTemplate { get; set; }
        public DataTemplate EmptyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast assumes every bound item is a CollectionHeader.
            var header = (CollectionHeader)item;
            switch (header.Id)
            {
                case (int)CommonEnums.WebApiId.HighlightedBanner:
                    return BannerTemplate;

                case (int)CommonEnums.WebApiId.FiftyPercentOffComic:
                    return BoxTemplate;

                case (int)CommonEnums.WebApiId.CurrentReadingList:
                    return ReadingListTemplate;

                case (int)CommonEnums.WebApiId.VerifyEmailInformation:
                    return VerifyEmailTemplate;

                default:
                    // Emptiness is checked before HighLightContent, so a section with highlight
                    // content but no summary items still gets EmptyTemplate.
                    if (header.SummaryItems == null || header.SummaryItems.Count == 0)
                    {
                        return EmptyTemplate;
                    }
                    else
                    {
                        if (header.HighLightContent != null)
                        {
                            return HighlightTemplate;
                        }
                        else
                        {
                            return DefaultTemplate;
                        }
                    }
            }
        }
    }
}
