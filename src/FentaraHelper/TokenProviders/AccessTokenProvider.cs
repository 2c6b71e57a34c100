/*
 * Obtains access tokens from the identity server and caches them in IMemoryCache for 100 seconds,
 * keyed by the scopes string. GetAccessToken serves a cached token or fetches one, and ResetToken
 * evicts the entry and fetches again. Both fetch through GetAccessTokenInternal, which posts
 * client id, secret, grant type and scope as a form to the /connect/token path of the configured
 * Identity domain. ExtractToken turns the JSON reply into the access_token string. A failure at
 * any step is logged and returns null instead of throwing.
 */
using ObreRel.ApiModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace ObreRel.TokenProviders
{
    public class AccessTokenProvider : ITokenProvider
    {
        private readonly ILogger<AccessTokenProvider> logger;
        private readonly IConfiguration _configuration;
        private readonly IMemoryCache cache;
        private const string MEM_CACHE_PREFIX = "AccessTokenProvider";
        /// <summary>
        /// Cache lifetime in seconds. Entries use absolute expiration, so a token is refetched 100
        /// s after it was cached, whether or not it is still in use.
        /// </summary>
        private const int MEM_CACHE_EXP = 100;

        public AccessTokenProvider(IConfiguration configuration, ILoggerFactory loggerFactory, IMemoryCache memoryCache)
        {
            logger = loggerFactory.CreateLogger<AccessTokenProvider>();
            _configuration = configuration;
            cache = memoryCache;
        }

        public async Task<string> GetAccessToken(string scopes)
        {
            var key = $"AccessTokenProvider_{scopes}";
            // A null fetch result is returned directly without being cached, so the next call asks
            // the identity server again instead of serving a cached null.
            if (!cache.TryGetValue(key, out var rt))
            {
                rt = await GetAccessTokenInternal(scopes);
                if (rt == null)
                    return null;
                cache.Set(key, rt, DateTime.Now.AddSeconds(MEM_CACHE_EXP));
            }

            return rt?.ToString();
        }

        public async Task<string> ResetToken(string scopes)
        {
            try
            {
                // Removing the entry first forces GetOrCreateAsync below to run its factory
                // instead of returning the old token.
                cache.Remove($"AccessTokenProvider_{scopes}");
            }
            catch { }

            return await cache.GetOrCreateAsync(
                $"AccessTokenProvider_{scopes}",
                async cacheEntry =>
                {
                    cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(MEM_CACHE_EXP);
                    return await GetAccessTokenInternal(scopes);
                });
        }

        private async Task<string> GetAccessTokenInternal(string scopes)
        {
            try
            {
                var CLIENT_ID = _configuration.GetValue<string>("IdentityServer_ClientId");
                var CLIENT_GRANT_TYPE = _configuration.GetValue<string>("IdentityServer_ClientCridGrantType");
                var CLIENT_SECRET = _configuration.GetValue<string>("IdentityServer_ClientSecret");
                var IDENTITY_URL = _configuration.GetSection("Domains").GetValue<string>("Identity");

                using (var Client = new HttpClient())
                {
                    var req = new HttpRequestMessage(HttpMethod.Post, IDENTITY_URL + "/connect/token");
                    var content = "client_id=" + CLIENT_ID + "&client_secret=" + CLIENT_SECRET + "&grant_type=" + CLIENT_GRANT_TYPE + "&scope=" + scopes;
                    req.Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded");

                    var reqResult = await Client.SendAsync(req);
                    var json = await reqResult.Content.ReadAsStringAsync();

                    // On a non-success status, the response body is logged and the method returns
                    // null without parsing it.
                    if (!reqResult.IsSuccessStatusCode)
                    {
                        logger.LogWarning("GetAccessTokenInternal " + json);
                        return null;
                    }

                    return await ExtractToken(json);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("LogError {0}", ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// Treats a non-empty Error field as failure. Otherwise it returns access_token, which is
        /// null if the JSON lacks that field or is the literal null.
        /// </summary>
        private async Task<string> ExtractToken(string json)
        {
            try
            {
                var error = JsonConvert.DeserializeObject<ApiResponseModel>(json);

                if (!string.IsNullOrEmpty(error?.Error))
                {
                    logger.LogWarning("ExtractToken Error: " + error.Error);
                    return null;
                }
                return error?.access_token;
            }
            catch (Exception ex)
            {
                logger.LogError("ExtractToken", ex.ToString());
            }
            return null;
        }
    }
}
