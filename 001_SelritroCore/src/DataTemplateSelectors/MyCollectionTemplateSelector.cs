/*
 * Picks the layout for each section of the collection screen from the Type of its
 * MyCollectionSection item. Each listed MyCollectionSectionType value has its own template
 * property: comics, search, collections, three reading-list variants, reading statistics, four
 * chart variants and basic banners. The mapping is one to one, so adding a section type means
 * adding both a property here and a case below. A type with no case returns null rather than a
 * fallback template.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class MyCollectionTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each property must be assigned before the list renders; an unassigned one is returned as
        /// null for its section type.
        /// </summary>
        public DataTemplate ComicsTemplate { get; set; }
        public DataTemplate SearchTemplate { get; set; }
        public DataTemplate CollectionsTemplate { get; set; }
        public DataTemplate ReadingListTemplate { get; set; }
        public DataTemplate ReadingListAllReadTemplate { get; set; }
        public DataTemplate ReadingListBasicTemplate { get; set; }
        public DataTemplate ReadingStatisticsTemplate { get; set; }
        public DataTemplate ChartsTemplate { get; set; }
        public DataTemplate ChartsEvolutionTemplate { get; set; }
        public DataTemplate ChartsPurchasesTemplate { get; set; }
        public DataTemplate ChartsDistributionTemplate { get; set; }
        public DataTemplate BasicBannersTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws for items that are not MyCollectionSection, so the bound list must
            // hold only sections.
            var section = (MyCollectionSection)item;
            switch(section.Type)
            {
                case CommonEnums.MyCollectionSectionType.Comics:
                    return ComicsTemplate;
                case CommonEnums.MyCollectionSectionType.Search:
                    return SearchTemplate;
                case CommonEnums.MyCollectionSectionType.Collections:
                    return CollectionsTemplate;
                case CommonEnums.MyCollectionSectionType.ReadingList:
                    return ReadingListTemplate;
                case CommonEnums.MyCollectionSectionType.ReadingListAllRead:
                    return ReadingListAllReadTemplate;
                case CommonEnums.MyCollectionSectionType.ReadingListBasic:
                    return ReadingListBasicTemplate;
                case CommonEnums.MyCollectionSectionType.ReadingStatistics:
                    return ReadingStatisticsTemplate;
                case CommonEnums.MyCollectionSectionType.Charts:
                    return ChartsTemplate;
                case CommonEnums.MyCollectionSectionType.ChartsEvolution:
                    return ChartsEvolutionTemplate;
                case CommonEnums.MyCollectionSectionType.ChartsPurchases:
                    return ChartsPurchasesTemplate;
                case CommonEnums.MyCollectionSectionType.ChartsDistribution:
                    return ChartsDistributionTemplate;

                // The singular BasicBanner enum value maps to the plural BasicBannersTemplate
                // property.
                case CommonEnums.MyCollectionSectionType.BasicBanner:
                    return BasicBannersTemplate;

                // A section type added to the enum without a matching case lands here and gets
                // null.
                default:
                    return null;
            }
        }
    }
}
