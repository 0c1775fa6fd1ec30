/*
 * An Editor that requests a new measure on each text change, but only while its height is below 80
 * units.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class ExpandableEditor : Editor
	{
		public ExpandableEditor()
		{
			TextChanged += (sender, e) => { InvalidateMeasure(); };
		}

		protected override void InvalidateMeasure()
		{
			// Height is -1 before the first layout, which also passes this check.
			if (Height < 80)
			{
				base.InvalidateMeasure();
			}
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			InvalidateMeasure();
		}
	}
}
