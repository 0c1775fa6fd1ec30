/*
 * Declares generic HTTP calls that return T for a URL and an operation mode, with or without an
 * HttpContent body. The authorization token and scheme default to empty strings.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;

namespace Selritro.Core.Services
{
    public interface IHttpService
    {
        Task<T> ExecuteQuery<T>(string url, CommonEnums.HttpOperationMode mode, string authorizationToken = "", string authorizationScheme = "");
        Task<T> ExecuteQuery<T>(string url, CommonEnums.HttpOperationMode mode, HttpContent content, string authorizationToken = "", string authorizationScheme = "");
    }
}
