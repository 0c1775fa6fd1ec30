/*
 * Event data pairing a success flag with a raw avatar byte array.
 */
using System;

namespace Selritro.Core.Views.Modals
{
    public class EditProfileEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public byte[] AvatarBytes { get; set; }
    }
}
