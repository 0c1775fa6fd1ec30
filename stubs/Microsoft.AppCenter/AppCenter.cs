// Stand-in for the Microsoft.AppCenter package, which no registry here serves: it records the start call and sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the crash and analytics services.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object Gate = new object();
        private static readonly List<Type> StartedServices = new List<Type>();

        /// <summary>
        /// The secret given to the last <see cref="Start"/>; null before any.
        /// </summary>
        public static string AppSecret { get; private set; }

        /// <summary>
        /// Services started so far.
        /// </summary>
        public static IReadOnlyList<Type> Services
        {
            get
            {
                lock (Gate)
                {
                    return StartedServices.ToList();
                }
            }
        }

        public static bool Configured => AppSecret != null;

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                AppSecret = appSecret;
                foreach (var service in services ?? new Type[0])
                {
                    if (service != null && !StartedServices.Contains(service))
                    {
                        StartedServices.Add(service);
                    }
                }
            }
        }
    }
}
