/*
 * Names the platform effects the shared code can request, and wraps one of them in a
 * RoutingEffect. EffectIds builds each "group.name" id from one private prefix.
 * EntryBorderlessEffect passes its id to the RoutingEffect base and carries a Padding value.
 */
namespace Selritro.Core.Effects
{
	public static class EffectIds
	{
		/// <summary>
		/// Private and not readonly, and nothing in this class assigns it, so "Selritro" is the
		/// prefix of every id here.
		/// </summary>
		static string ResolutionGroupName = "Selritro";

		/// <summary>
		/// Each id is rebuilt from ResolutionGroupName on every read, so it always reflects that
		/// field's current value. Xamarin.Forms resolves a RoutingEffect by "group.name", so each
		/// string must match the platform export exactly; e.g. "Selritro.EntryBorderlessEffect".
		/// </summary>
		public static string LabelLineSpacingEffect =>
			ResolutionGroupName + ".LabelLineSpacingEffect";
		public static string LabelUpperCaseEffect =>
			ResolutionGroupName + ".LabelUpperCaseEffect";
		public static string LabelStrikethroughEffect =>
			ResolutionGroupName + ".LabelStrikethroughEffect";
		public static string ButtonContentEffect =>
			ResolutionGroupName + ".ButtonContentEffect";
		public static string ButtonPressEffect =>
			ResolutionGroupName + ".ButtonPressEffect";
		public static string ButtonCustomPressEffect =>
			ResolutionGroupName + ".ButtonCustomPressEffect";
		public static string EntryWithoutAccesoryEffect =>
			ResolutionGroupName + ".EntryWithoutAccesoryEffect";
		public static string ScrollViewNoSafeAreaEffect =>
			ResolutionGroupName + ".ScrollViewNoSafeAreaEffect";
		public static string ScrollViewNoOverScrollEffect =>
			ResolutionGroupName + ".ScrollViewNoOverScrollEffect";
		public static string EntrySelectFocusEffect =>
			ResolutionGroupName + ".EntrySelectFocusEffect";
		public static string EntryFormEffect =>
			ResolutionGroupName + ".EntryFormEffect";
		public static string EntryBorderlessEffect =>
			ResolutionGroupName + ".EntryBorderlessEffect";
		public static string EntryKeyboardTypeEffect =>
			ResolutionGroupName + ".EntryKeyboardTypeEffect";
		public static string EntryWithImageEffect =>
			ResolutionGroupName + ".EntryWithImageEffect";
		public static string EditorFormEffect =>
			ResolutionGroupName + ".EditorFormEffect";
		public static string EditorBorderlessEffect =>
			ResolutionGroupName + ".EditorBorderlessEffect";
		public static string DropShadowEffect =>
			ResolutionGroupName + ".DropShadowEffect";
		public static string RoundCornersEffect =>
			ResolutionGroupName + ".RoundCornersEffect";
		public static string CircleEffect =>
			ResolutionGroupName + ".CircleEffect";
		public static string ListViewPaddingEffect =>
			ResolutionGroupName + ".ListViewPaddingEffect";
		public static string ScrollViewNoNestedScrollingEffect =>
			ResolutionGroupName + ".ScrollViewNoNestedScrollingEffect";
		public static string LinearGradientBackgroundEffect =>
			ResolutionGroupName + ".LinearGradientBackgroundEffect";
		public static string AnimationViewFixEffect =>
			ResolutionGroupName + ".AnimationViewFixEffect";
	}

	/// <summary>
	/// Adding an instance to an Entry's Effects makes Xamarin.Forms look up the platform effect
	/// under EffectIds.EntryBorderlessEffect.
	/// </summary>
	public class EntryBorderlessEffect : Xamarin.Forms.RoutingEffect
    {
		/// <summary>
		/// The id string is computed once, here, so each instance keeps the prefix value that was
		/// current when it was constructed.
		/// </summary>
		public EntryBorderlessEffect() : base(EffectIds.EntryBorderlessEffect)
		{
		}

		/// <summary>
		/// Plain auto-property, not a BindableProperty, so changing it after the effect is attached
		/// raises no change notification; left unset it is a zero Thickness on all four sides.
		/// </summary>
		public Xamarin.Forms.Thickness Padding { get; set; }
    }
}
