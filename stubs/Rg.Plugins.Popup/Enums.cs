// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: the enum the app's popup animation uses.
namespace Rg.Plugins.Popup.Enums
{
    /// <summary>
    /// Where a popup moves in from and out to.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}
