/*
 * Declares two awaitable actions that deliver their responses through callbacks rather than return
 * values.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Models;

namespace Selritro.Core.Services
{
    public interface IComicService
    {
        Task MarkRead(ComicReadHeader header, Action<ComicReadResponse> callback);
        Task RateSeries(SeriesRateHeader header, Action<SeriesRateResponse> callback);
    }
}
