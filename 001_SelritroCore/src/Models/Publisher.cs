using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Publisher id and name. Only assigning Name is reported through RaisePropertyChanged; Id
	/// changes silently.
	/// </summary>
	public class Publisher : BindableObject
	{
		private string name;

		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				RaisePropertyChanged(nameof(Name));
			}
		}
	}
}
