/*
 * Lists navigation bar actions; None is 0 and the rest count up implicitly.
 */
namespace Selritro.Core.Views.Controls
{
    public enum CustomNavBarAction
    {
        None = 0,
        Search,
        Share,
        Filter,
        Add,
        Settings,
        AddToList,
        BarcodeScan,
        Text
    }
}
