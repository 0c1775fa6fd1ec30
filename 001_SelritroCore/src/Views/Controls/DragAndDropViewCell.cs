/*
 * A ViewCell subclass whose constructor adds no behaviour.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class DragAndDropViewCell : ViewCell
	{
		public DragAndDropViewCell()
		{
		}
	}
}
