/*
 * Sends HTTP requests to the configured web API base address and turns the responses into typed
 * objects with Json.NET. Callers use ExecuteQuery, which picks a verb helper by operation mode.
 * Each helper gets the shared HttpClient from GetClient, sends the request and passes the response
 * to ProcessResponse, which deserializes success bodies and throws HttpResponseException for
 * failed statuses. The client is shared state guarded by a lock and is rebuilt whenever the
 * authorization token differs from the last one used.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Common.Exceptions.CustomExceptions;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.HttpService))]

namespace Selritro.Core.Services
{
    public class HttpService : IHttpService
    {
        private readonly JsonSerializer serializer;
        /// <summary>
        /// Outside the constructor, this is only replaced, inside clientLock in GetClient, when the
        /// token changes.
        /// </summary>
        private HttpClient client;
        /// <summary>
        /// Starts as null, so the first GetClient call, even with the default empty token, counts
        /// as a change and builds a fresh client.
        /// </summary>
        private string lastToken;
        private readonly object clientLock = new object();

        public HttpService()
        {
            client = CreateClient();
            serializer = new JsonSerializer();
        }

        public async Task<T> ExecuteQuery<T>(string url, CommonEnums.HttpOperationMode mode, string authorizationToken = "", string authorizationScheme = "")
        {
            // Supplies an empty body so every mode can share the content-taking overload; the GET
            // and DELETE paths never send it.
            var content = new StringContent(string.Empty);
            return await ExecuteQuery<T>(url, mode, content, authorizationToken, authorizationScheme).ConfigureAwait(false);
        }

        public async Task<T> ExecuteQuery<T>(string url, CommonEnums.HttpOperationMode mode, HttpContent content, string authorizationToken = "", string authorizationScheme = "")
        {
            var result = default(T);

            // A mode outside these four cases sends nothing and returns default(T).
            switch (mode)
            {
                case CommonEnums.HttpOperationMode.GET:
                    result = await GetAsync<T>(url, authorizationToken, authorizationScheme).ConfigureAwait(false);
                    break;
                case CommonEnums.HttpOperationMode.POST:
                    result = await PostAsync<T>(url, content, authorizationToken, authorizationScheme).ConfigureAwait(false);
                    break;
                case CommonEnums.HttpOperationMode.PUT:
                    result = await PutAsync<T>(url, content, authorizationToken, authorizationScheme).ConfigureAwait(false);
                    break;
                case CommonEnums.HttpOperationMode.DELETE:
                    result = await DeleteAsync<T>(url, authorizationToken, authorizationScheme).ConfigureAwait(false);
                    break;
            }

            return result;
        }

        private async Task<T> GetAsync<T>(string url, string authorizationToken, string authorizationScheme = "")
        {
            // The helper keeps its own reference, so a later token change that replaces the field
            // does not affect a request already being sent.
            var client = GetClient(authorizationToken, authorizationScheme);
            var response = await client.GetAsync(url).ConfigureAwait(false);
            return await ProcessResponse<T>(response);
        }

        private async Task<T> PostAsync<T>(string url, HttpContent content, string authorizationToken = "", string authorizationScheme = "")
        {
            var client = GetClient(authorizationToken, authorizationScheme);
            var response = await client.PostAsync(url, content).ConfigureAwait(false);
            return await ProcessResponse<T>(response);
        }

        private async Task<T> PutAsync<T>(string url, HttpContent content, string authorizationToken = "", string authorizationScheme = "")
        {
            var client = GetClient(authorizationToken, authorizationScheme);
            var response = await client.PutAsync(url, content).ConfigureAwait(false);
            return await ProcessResponse<T>(response);
        }

        private async Task<T> DeleteAsync<T>(string url, string authorizationToken = "", string authorizationScheme = "")
        {
            var client = GetClient(authorizationToken, authorizationScheme);
            var response = await client.DeleteAsync(url).ConfigureAwait(false);
            return await ProcessResponse<T>(response);
        }

        private HttpClient CreateClient()
        {
            var httpClientHandler = new HttpClientHandler();

            if (httpClientHandler.SupportsAutomaticDecompression)
            {
                httpClientHandler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            }

            var client = new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(CommonSettings.WEB_API_URI),
                Timeout = new TimeSpan(0, 1, 30)
            };

            client.DefaultRequestHeaders.AcceptLanguage.Clear();
            // Sends only the two-letter language of the app's string culture, e.g. "en", so every
            // request carries the same Accept-Language.
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(Strings.Strings.Culture.TwoLetterISOLanguageName));
            return client;
        }

        private HttpClient GetClient(string authorizationToken = "", string authorizationScheme = "")
        {
            try
            {
                lock (clientLock)
                {
                    // Tokens are compared by string value: repeating the same token reuses one
                    // client, while alternating between two tokens rebuilds it on every call.
                    if (lastToken != authorizationToken)
                    {
                        lastToken = authorizationToken;
                        client = CreateClient();

                        // An empty or whitespace token gives a client with no Authorization
                        // header.
                        if (!string.IsNullOrWhiteSpace(authorizationToken))
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authorizationScheme, authorizationToken);
                        }
                    }

                    return client;
                }
            }
            catch (Exception ex)
            {
                // If building the client throws, the error is logged and a new client without an
                // Authorization header is returned instead.
                ErrorLog.RegisterException(ex, true);
            }
            return CreateClient();
        }

        private async Task<T> ProcessResponse<T>(HttpResponseMessage response)
        {
            // A null response yields default(T) without throwing.
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    return await ProcessJson<T>(response.Content).ConfigureAwait(false);
                }
                else
                {
                    ApiError error = null;
                    try
                    {
                        // Only a JSON error body is read into ApiError. Any other content type, or
                        // a parse failure caught below, leaves error null.
                        if (response.Content.Headers.ContentType?.MediaType == "application/json")
                        {
                            error = await ProcessJson<ApiError>(response.Content).ConfigureAwait(false);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The finally block always throws, so a failed status never returns
                        // normally. For example, ReasonPhrase "Bad Request" with ApiError.Error
                        // "Invalid id" gives "Bad Request - Invalid id", and an empty ReasonPhrase
                        // falls back to the enum name, such as "BadRequest".
                        var reason = !string.IsNullOrEmpty(response.ReasonPhrase) ? response.ReasonPhrase : response.StatusCode.ToString();
                        if (error != null && !string.IsNullOrEmpty(error.Error))
                        {
                            reason += $" - {error.Error}";
                        }
                        throw new HttpResponseException(response.StatusCode, reason, error);
                    }
                }
            }
            return default(T);
        }

        private async Task<T> ProcessJson<T>(HttpContent content)
        {
            // The body is streamed into Json.NET rather than read into a string first. Disposing
            // the readers also closes the stream.
            var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);

            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(reader);
            }
        }
    }
}
