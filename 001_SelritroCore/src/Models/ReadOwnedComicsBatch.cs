/*
 * Batch of edition ids, serialized with "readedAt", an optional DateTime that stays null if not
 * set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class ReadOwnedComicsBatch
	{
		#region Properties

		[JsonProperty(PropertyName = "editionsId")]
		public List<int> EditionsId { get; set; }

		[JsonProperty(PropertyName = "readedAt")]
		public DateTime? ReadedAt { get; set; }

		#endregion
	}
}
