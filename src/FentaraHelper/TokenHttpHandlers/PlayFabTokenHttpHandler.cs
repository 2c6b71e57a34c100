/*
 * Adds an X-EntityToken header to each outgoing request, using a token from the ITokenProvider. If
 * the first reply does not have a success status, the handler fetches a freshly reset token and
 * resends the request once.
 */
using ObreRel.TokenProviders;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObreRel.TokenHttpHandlers
{
    class PlayFabTokenHttpHandler : DelegatingHandler
    {
        private const string AuthHeader = "X-EntityToken";
        private readonly ITokenProvider tokenProvider;
        private readonly string scopes;

        public PlayFabTokenHttpHandler(HttpMessageHandler innerHandler, ITokenProvider tokenProvider, string scopes)
            : base(innerHandler)
        {
            this.tokenProvider = tokenProvider;
            this.scopes = scopes;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancelation)
        {
            var token = await tokenProvider.GetAccessToken(scopes);
            // Removes any existing header first so that only one value is sent, because
            // Headers.Add appends to an existing header rather than replacing it.
            if (request.Headers.Contains(AuthHeader))
            {
                request.Headers.Remove(AuthHeader);
            }
            request.Headers.Add(AuthHeader, token);

            HttpResponseMessage response = null;
            response = await base.SendAsync(request, cancelation);

            if (response.IsSuccessStatusCode)
                return response;

            // Any non-success status triggers one reset and resend, not only 401. The second
            // response is returned whatever its status.
            token = await tokenProvider.ResetToken(scopes);

            request.Headers.Remove(AuthHeader);
            request.Headers.Add(AuthHeader, token);
            response = await base.SendAsync(request, cancelation);
            return response;
        }
    }
}
