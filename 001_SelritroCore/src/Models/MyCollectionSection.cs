/*
 * Pairs a section type with its home content and, optionally, statistics. The shorter constructor
 * leaves Statistics null.
 */
using System;
using Selritro.Core.Common;

namespace Selritro.Core.Models
{
	public class MyCollectionSection
	{
		public CommonEnums.MyCollectionSectionType Type { get; set; }
		public MyCollectionStadistics Statistics { get; set; }
		public MyCollectionHome Content { get; set; }

		public MyCollectionSection(CommonEnums.MyCollectionSectionType type, MyCollectionHome content)
		{
			Type = type;
			Content = content;
		}

		/// <summary>
		/// Chains to the two-argument constructor to set Type and Content first, then adds
		/// Statistics.
		/// </summary>
		public MyCollectionSection(CommonEnums.MyCollectionSectionType type, MyCollectionStadistics statistics, MyCollectionHome content) : this(type, content)
		{
			Statistics = statistics;
		}
	}
}
