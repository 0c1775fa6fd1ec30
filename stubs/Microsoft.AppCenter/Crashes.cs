// Stand-in for the Microsoft.AppCenter.Crashes package, which no registry here serves: it keeps the errors it is given and sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// An error handed to <see cref="Crashes.TrackError"/>.
    /// </summary>
    public sealed class TrackedError
    {
        internal TrackedError(Exception exception, IDictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(properties);
        }

        public Exception Exception { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// Crash reporting service.
    /// </summary>
    public static class Crashes
    {
        private static readonly object Gate = new object();
        private static readonly List<TrackedError> Tracked = new List<TrackedError>();

        /// <summary>
        /// Errors tracked so far, oldest first, whether or not AppCenter was started.
        /// </summary>
        public static IReadOnlyList<TrackedError> TrackedErrors
        {
            get
            {
                lock (Gate)
                {
                    return Tracked.ToList();
                }
            }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            lock (Gate)
            {
                Tracked.Add(new TrackedError(exception, properties));
            }
        }
    }
}
