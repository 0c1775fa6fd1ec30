/*
 * Event arguments naming which ad type and which ad event type a raised event refers to.
 */
using Selritro.Core.Services.FirebaseAdsService.Enums;
using System;

namespace Selritro.Core.Services.FirebaseAdsService
{
    public class FirebaseAdEventArgs : EventArgs
    {
        public FirebaseAdTypeEnum AdType { get; set; }
        public FirebaseEventTypeEnum EvenType { get; set; }
    }
}
