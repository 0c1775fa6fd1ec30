/*
 * Pairs a SeriesRateStep type with a caption, description and rate. These are plain CLR
 * properties, not bindable properties.
 */
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Models
{
    public class SeriesRateInfo : BindableObject
    {
        public SeriesRateStep Type { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public int Rate { get; set; }
    }
}
