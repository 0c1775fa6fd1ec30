/*
 * Extends BoxView with plain dash width and spacing properties that are not bindable.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class DashedLineView : BoxView
	{
		public int DashWidth { set; get; }
		public int DashSpacing { set; get; }
	}
}
