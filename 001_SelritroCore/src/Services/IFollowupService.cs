/*
 * Declares one awaitable call that takes a series id and returns a bool.
 */
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public interface IFollowupService
    {
        Task<bool> ComicAdded(int idSeries);
    }
}
