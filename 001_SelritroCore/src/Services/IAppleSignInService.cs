/*
 * Declares Apple sign-in: an availability flag, a lookup that returns one of four credential
 * states, and an awaitable sign-in that returns an AppleAccount.
 */
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown
    }

    public interface IAppleSignInService
    {
        bool IsAvailable { get; }

        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

        Task<AppleAccount> SignInAsync();
    }
}
