/*
 * Chooses the layout for each step of a series rating flow from the Type of its SeriesRateInfo
 * item. Default and Review have their own templates, and every other step type shares
 * RateStepTemplate.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class SeriesRateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultRateTemplate { get; set; }
        public DataTemplate RateStepTemplate { get; set; }
        public DataTemplate ReviewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var info = (SeriesRateInfo)item;
            switch (info.Type)
            {
                case CommonEnums.SeriesRateStep.Default:
                    return DefaultRateTemplate;

                case CommonEnums.SeriesRateStep.Review:
                    return ReviewTemplate;

                // Any SeriesRateStep value other than Default or Review, including ones added
                // later, reuses the step layout.
                default:
                    return RateStepTemplate;
            }
        }
    }
}
