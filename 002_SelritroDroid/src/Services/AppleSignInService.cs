/*
 * Reports Apple sign-in as unavailable on Android, and both of its operations fail with
 * NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Services;

namespace Selritro.Droid.Services
{
    public class AppleSignInService : IAppleSignInService
    {
        public bool IsAvailable => false;

        public Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId)
        {
            // The exception is carried in a faulted task rather than thrown here, so callers only
            // see it when they await the result.
            return Task.FromException<AppleSignInCredentialState>(new NotSupportedException());
        }

        public Task<AppleAccount> SignInAsync()
        {
            return Task.FromException<AppleAccount>(new NotSupportedException());
        }
    }
}
