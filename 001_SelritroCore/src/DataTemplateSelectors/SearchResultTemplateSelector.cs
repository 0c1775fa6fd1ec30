/*
 * Chooses the view cell for each search result from the TypeId of its CollectionItem, cast to
 * CollectionItemType. Unlike the other selectors here, it builds its five templates itself in the
 * constructor, each wrapping a fixed search result view cell type, so nothing has to be assigned
 * from markup. Publishers, authors, users and lists get their own cells, and everything else uses
 * the comic cell.
 */
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class SearchResultTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Created once per selector instance and reused for every item, so the same DataTemplate
        /// object is returned for all results of one kind.
        /// </summary>
        DataTemplate comicTemplate;
        DataTemplate listTemplate;
        DataTemplate userTemplate;
        DataTemplate publisherTemplate;
        DataTemplate authorTemplate;

        public SearchResultTemplateSelector()
        {
            // Create instances of templates (once)
            comicTemplate = new DataTemplate(typeof(SearchResultComicViewCell));
            listTemplate = new DataTemplate(typeof(SearchResultListViewCell));
            userTemplate = new DataTemplate(typeof(SearchResultUserViewCell));
            publisherTemplate = new DataTemplate(typeof(SearchResultPublisherViewCell));
            authorTemplate = new DataTemplate(typeof(SearchResultAuthorViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var collectionItem = (CollectionItem)item;
            // TypeId is cast straight to the enum, so any integer is accepted and unmatched values
            // fall through to default.
            switch ((CollectionItemType)collectionItem.TypeId)
            {
                case CollectionItemType.Publisher:
                    return publisherTemplate;

                case CollectionItemType.Author:
                    return authorTemplate;

                case CollectionItemType.User:
                    return userTemplate;

                case CollectionItemType.List:
                    return listTemplate;

                // Collection results and any unrecognised TypeId share the comic cell, so a new
                // result type renders as a comic until it gets its own case.
                case CollectionItemType.Collection:
                default:
                    return comicTemplate;
            }
        }
    }
}
