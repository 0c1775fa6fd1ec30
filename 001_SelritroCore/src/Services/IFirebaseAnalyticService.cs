/*
 * Declares event logging with an optional string-to-string parameter map that defaults to null.
 */
using System.Collections.Generic;

namespace Selritro.Core.Services
{
    public interface IFirebaseAnalyticService
    {
        void LogEvent(string eventName, IDictionary<string, string> parameters = null);
    }
}
