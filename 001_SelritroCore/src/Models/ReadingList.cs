/*
 * Reading list with comics, suggestions and three counters. Comics and all three counters pass
 * their own name to RaisePropertyChanged when assigned; Suggestions is a plain list with no
 * notification.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class ReadingList : BindableObject
	{
		#region Properties

		private RangeEnabledObservableCollection<ReadingListComic> comics;
		private int unreadCount;
		/// <summary>
		/// Starts at -1 rather than 0. An object whose JSON lacks "readedThisMonth" therefore keeps
		/// -1, which can be told apart from a real count of zero.
		/// </summary>
		private int readedThisMonth = -1;
		private int pendingComics;

		[JsonProperty(PropertyName = "comics")]
		public RangeEnabledObservableCollection<ReadingListComic> Comics
		{
			get
			{
				return comics;
			}
			set
			{
				comics = value;
				RaisePropertyChanged(nameof(Comics));
			}
		}

		[JsonProperty(PropertyName = "suggestions")]
		public List<ReadingListComic> Suggestions { get; set; }

		/// <summary>
		/// The JSON key is all lowercase, "pendingcomics", unlike the camel-case "unreadCount" and
		/// "readedThisMonth".
		/// </summary>
		[JsonProperty(PropertyName = "pendingcomics")]
		public int PendingComics
		{
			get { return pendingComics; }
			set
			{
				pendingComics = value;
				RaisePropertyChanged(nameof(PendingComics));
			}
		}

		[JsonProperty(PropertyName = "unreadCount")]
		public int UnreadCount
		{
			get { return unreadCount; }
			set
			{
				unreadCount = value;
				RaisePropertyChanged(nameof(UnreadCount));
			}
		}

		[JsonProperty(PropertyName = "readedThisMonth")]
		public int ReadedThisMonth
		{
			get { return readedThisMonth; }
			set
			{
				readedThisMonth = value;
				RaisePropertyChanged(nameof(ReadedThisMonth));
			}
		}
		#endregion
	}
}
