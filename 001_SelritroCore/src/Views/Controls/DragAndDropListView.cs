/*
 * A ListView that adds one bindable ICommand, EndReorderCommand, which defaults to null and flows
 * one way from the binding source to the view.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class DragAndDropListView : ListView
	{
		public static BindableProperty EndReorderCommandProperty = BindableProperty.Create(
			propertyName: "EndReorderCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(DragAndDropListView),
			defaultValue: default(ICommand),
			defaultBindingMode: BindingMode.OneWay);

		public ICommand EndReorderCommand
		{
			get => (ICommand)GetValue(EndReorderCommandProperty);
			set => SetValue(EndReorderCommandProperty, value);
		}
	}
}
