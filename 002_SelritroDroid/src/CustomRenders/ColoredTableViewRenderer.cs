/*
 * Android table view renderer that swaps in its own nested model renderer. Rows for the native
 * ListView are then built by CustomHeaderTableViewModelRenderer instead of the default model
 * renderer.
 */
using Android.Content;
using Android.Widget;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Selritro.Droid.CustomRenders;

namespace Selritro.Droid.CustomRenders
{
    public class ColoredTableViewRenderer : TableViewRenderer
    {
        public ColoredTableViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The base renderer calls this to get the row model. It receives the native ListView and
        /// the Forms TableView being rendered.
        /// </summary>
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new CustomHeaderTableViewModelRenderer(Context, listView, view);
        }

        private class CustomHeaderTableViewModelRenderer : TableViewModelRenderer
        {
            private readonly ColoredTableView _coloredTableView;

            public CustomHeaderTableViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
            {
                // The 'as' cast leaves the field null when the table is a plain TableView rather
                // than a ColoredTableView.
                _coloredTableView = view as ColoredTableView;
            }
        }
    }
}
