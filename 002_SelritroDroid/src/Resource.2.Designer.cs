#pragma warning disable 1591

namespace Selritro.Droid {
	
	
	/// <summary>
	/// <strong>General Information:</strong><br />
	/// This class contains all of the identifiers (e.g. View IDs, Strings, Menus,
	/// Storyboards) in the project and their respective CLR types. It is a 'build-time'
	/// representation of the res/value contents. It allows you to reference your
	/// resources in a shorthand manner, e.g. <code>Resource.Id.refresh_button</code>,
	/// to specify a resource identifier in code (which is equivalent to the int returned
	/// by calling R.id.refresh_button in Java).<br />
	/// <br />
	/// Unlike the actual R.java, this file is generated before the JIT compiler runs
	/// during debugging. If you are missing an entry here, ensure:
	/// <ol>
	///  <li>The missing entry exists in the project's res folders as an xml resource or
	///  in the project's Resources.resx file if it is a string.</li>
	///  <li>The resource is in scope for the package specified in your project's
	///  manifest.</li>
	///  <li>Your project has been rebuilt since adding the resource (though usually
	///  the IDE handles recompilation automatically).</li>
	///  <li>The resource is cosumed in an existing C# file in the project.</li>
	///  <li>Also double check that nothing is set to auto-generate in the Solution/
	///  Project/Build configuration.</li>
	/// </ol>
	/// <br />
	/// Because this file is regenerated, you will lose changes made to it (and in many
	/// cases, the entire build will fail until you remove the line or replace it with
	/// another valid resource ID).
	/// </summary>
	public partial class Resource {
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
