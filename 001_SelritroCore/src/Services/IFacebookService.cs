/*
 * Declares one awaitable Facebook login call that returns a string.
 */
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public interface IFacebookService
    {
        Task<string> DoFacebookLoginAsync();
    }
}
