// Stand-in for Xamarin.Essentials, whose served netstandard build throws off a phone: the share sheet,
// which here only records what it is asked to share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A link or text to share.
    /// </summary>
    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Uri { get; set; }
    }

    /// <summary>
    /// The system share sheet.
    /// </summary>
    public static class Share
    {
        private static readonly object Gate = new object();
        private static readonly List<ShareTextRequest> Made = new List<ShareTextRequest>();

        /// <summary>
        /// Requests made so far, oldest first.
        /// </summary>
        public static IReadOnlyList<ShareTextRequest> Requests
        {
            get
            {
                lock (Gate)
                {
                    return Made.ToList();
                }
            }
        }

        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            lock (Gate)
            {
                Made.Add(request);
            }
            return Task.CompletedTask;
        }
    }
}
