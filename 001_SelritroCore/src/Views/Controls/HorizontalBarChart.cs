/*
 * These are event argument types for a horizontal bar chart. One carries the selected entry and
 * the other carries a last entry for a load-more-items event, and both can be reassigned after
 * construction.
 */
using System;
namespace Selritro.Core.Views.Controls
{
	public class HorizontalBarChartItemSelectedEventArgs : EventArgs
	{
		public HorizontalBarChartItemSelectedEventArgs(HorizontalBarEntry selectedEntry)
		{
			this.SelectedEntry = selectedEntry;
		}

		public HorizontalBarEntry SelectedEntry { set; get; }
	}

	public class HorizontalBarChartLoadMoreItemsEventArgs : EventArgs
	{
		public HorizontalBarChartLoadMoreItemsEventArgs(HorizontalBarEntry lastEntry)
		{
			this.LastEntry = lastEntry;
		}

		public HorizontalBarEntry LastEntry { set; get; }
	}
}
