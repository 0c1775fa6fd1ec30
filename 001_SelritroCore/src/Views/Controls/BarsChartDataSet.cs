/*
 * Holds one series of bar values with its bar width (12 by default) and color. Values starts as an
 * empty list.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BarsChartDataSet
    {
        public List<double> Values { get; set; }

        public int Width { get; set; } = 12;

        public Color Color { get; set; }

        public BarsChartDataSet()
        {
            Values = new List<double>();
        }
    }
}
