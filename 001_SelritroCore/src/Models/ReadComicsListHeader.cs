/*
 * Plain user id with start and end dates stored as doubles.
 */
namespace Selritro.Core.Models
{
	public class ReadComicsListHeader
	{
		#region Properties

		public int IdUser { get; set; }

		public double StartDate { get; set; }

		public double EndDate { get; set; }

		#endregion
	}
}
