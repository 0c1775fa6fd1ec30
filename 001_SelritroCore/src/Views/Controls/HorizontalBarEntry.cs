/*
 * Holds one bar's legend text, integer value and an arbitrary tag object; the parameterless
 * constructor gives an empty legend, zero value and null tag.
 */
namespace Selritro.Core.Views.Controls {
    public class HorizontalBarEntry {
        public HorizontalBarEntry() : this(string.Empty, 0, null) { }

        public HorizontalBarEntry(string legend, int value, object tagData) {
            Legend = legend;
            Value = value;
            TagData = tagData;
        }

        public string Legend { get; set; }
        public int Value { get; set; }
        public object TagData { get; set; }
    }
}
