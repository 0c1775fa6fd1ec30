/*
 * Event data carrying the box creation step that is current.
 */
using System;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
    public class BoxCreationEventArgs : EventArgs
    {
        public BoxCreationStep CurrentStep { get; set; }
    }
}
