/*
 * A plain view whose only state is its ad format, smart banner by default.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AdView : View
    {
        public CommonEnums.AdType AdType { get; set; } = CommonEnums.AdType.SmartBanner;
    }
}
