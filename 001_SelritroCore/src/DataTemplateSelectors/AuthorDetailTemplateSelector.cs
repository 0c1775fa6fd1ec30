/*
 * Chooses the layout for each section of an author detail page from the Id of its CollectionHeader
 * item. Four WebApiId values map to their own templates, and any other Id falls back to
 * DefaultTemplate. The templates are public properties assigned by the consumer, so one left unset
 * is returned as null.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class AuthorDetailTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate NewReleasesTemplate { get; set; }
        public DataTemplate AllReleasesTemplate { get; set; }
        public DataTemplate PublishersTemplate { get; set; }
        public DataTemplate DedicationsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast requires every item in the bound list to be a CollectionHeader; any other
            // item type throws.
            var header = (CollectionHeader)item;
            switch (header.Id)
            {
                case (int)CommonEnums.WebApiId.NewReleasesFromAuthor:
                    return NewReleasesTemplate;

                case (int)CommonEnums.WebApiId.PublishersFromAuthor:
                    return PublishersTemplate;

                case (int)CommonEnums.WebApiId.AllReleasesFromAuthor:
                    return AllReleasesTemplate;

                case (int)CommonEnums.WebApiId.DedicationsFromAuthor:
                    return DedicationsTemplate;
            }

            return DefaultTemplate;
        }
    }
}
