/*
 * Holds the outcome of a subscription restore. The status code, expiration date and user come from
 * JSON, while Error and ErrorMessage are ignored by JSON and set by the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Models
{
    [SuppressMessage(
        "StyleCop.CSharp.OrderingRules",
        "SA1202:ElementsMustBeOrderedByAccess",
        Justification = "Ignore unnecesary attributes"
    )]
    [SuppressMessage(
        "Naming",
        "CA1716:Identifiers should not match keywords",
        Justification = "Param error naming use recommended in project linker"
    )]
    public class SubscriptionRestoreResult
    {
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "expirationDate")]
        public DateTime ExpirationDate { get; set; }

        [JsonProperty(PropertyName = "user")]
        public UserData User { get; set; }

        [JsonIgnore]
        public ESubscriptionRestoredError Error { get; set; }

        [JsonIgnore]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (Error is None and Status is 2) or
        /// Status is 1. Status 1 counts as restored whatever Error holds, Status 2 counts only with
        /// no error, and any other status never counts.
        /// </summary>
        public bool Restored => Error == ESubscriptionRestoredError.None && Status == 2 || Status == 1;

        public SubscriptionRestoreResult()
        {
            Error = ESubscriptionRestoredError.None;
        }
    }
}
