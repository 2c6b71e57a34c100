/*
 * Builds HttpClient instances that route every request through PlayFabTokenHttpHandler, which
 * attaches an entity token from the shared PlayFabTokenProvider. Each call creates a new client
 * and handler chain over a fresh HttpClientHandler.
 */
using ObreRel.TokenHttpHandlers;
using ObreRel.TokenProviders;
using System;
using System.Net.Http;

namespace ObreRel.TokenFactory
{
    public class HttpCliWithPlayFabTokenFactory
    {
        private readonly PlayFabTokenProvider tokenProvider;
        const string DEFAULT_SCOPES = "client_scope scope2";

        public HttpCliWithPlayFabTokenFactory(PlayFabTokenProvider tokenProvider)
        {
            this.tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Uses the default scopes and sets an explicit 100-second timeout.
        /// </summary>
        public HttpClient CreateClient()
        {
            return new HttpClient(new PlayFabTokenHttpHandler(new HttpClientHandler(), tokenProvider, DEFAULT_SCOPES)) { Timeout = TimeSpan.FromSeconds(100) };
        }

        /// <summary>
        /// Uses scopes chosen by the caller and leaves the timeout at HttpClient's default, which
        /// is also 100 seconds.
        /// </summary>
        public HttpClient CreateClient(string scopes)
        {
            return new HttpClient(new PlayFabTokenHttpHandler(new HttpClientHandler(), tokenProvider, scopes));
        }
    }
}
