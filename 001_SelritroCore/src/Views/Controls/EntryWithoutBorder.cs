/*
 * An Entry subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class EntryWithoutBorder : Entry
	{
		public EntryWithoutBorder()
		{
		}
	}
}
