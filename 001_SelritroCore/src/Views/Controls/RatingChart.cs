/*
 * Defines a 56-unit-high view whose only data is a bindable array of rating counts. It holds no
 * drawing code of its own.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class RatingChart : View
    {
        public static readonly BindableProperty RatingCountsProperty = BindableProperty.Create(
            nameof(RatingCounts),
            typeof(int[]),
            typeof(RatingChart)
        );

        public int[] RatingCounts
        {
            get => ((int[])GetValue(RatingCountsProperty));
            set => SetValue(RatingCountsProperty, value);
        }

        public RatingChart()
        {
            HeightRequest = 56;
        }
    }
}
