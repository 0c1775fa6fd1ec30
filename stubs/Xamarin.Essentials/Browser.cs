// Stand-in for Xamarin.Essentials, whose served netstandard build throws off a phone: the system browser,
// which here only records the addresses it is asked to open.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Which browser opens a link.
    /// </summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    /// <summary>
    /// Whether the in-app browser shows the page title.
    /// </summary>
    public enum BrowserTitleMode
    {
        Default,
        Show,
        Hide
    }

    /// <summary>
    /// How a link is opened.
    /// </summary>
    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }

        public Color? PreferredToolbarColor { get; set; }

        public Color? PreferredControlColor { get; set; }
    }

    /// <summary>
    /// Opens web links.
    /// </summary>
    public static class Browser
    {
        private static readonly object Gate = new object();
        private static readonly List<string> Opened = new List<string>();

        /// <summary>
        /// Addresses opened so far, oldest first.
        /// </summary>
        public static IReadOnlyList<string> OpenedUrls
        {
            get
            {
                lock (Gate)
                {
                    return Opened.ToList();
                }
            }
        }

        /// <summary>
        /// Records the address; true as the link counts as opened.
        /// </summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            lock (Gate)
            {
                Opened.Add(uri);
            }
            return Task.FromResult(true);
        }
    }
}
