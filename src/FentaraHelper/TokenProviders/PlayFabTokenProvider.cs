/*
 * Fetches a PlayFab entity token using the configured secret key and caches it in IMemoryCache for
 * one hour, keyed by the scopes string. GetAccessToken and ResetToken use the same cache key and
 * fetch path, but ResetToken evicts the entry first to force a new fetch. GetAccessTokenInternal
 * posts id and type as JSON to the Authentication/GetEntityToken path of the configured PlayFab
 * domain, and ExtractToken reads data.EntityToken from the reply. The scopes only separate cache
 * entries; the request itself does not use them. Errors are logged and yield null.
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
    public class PlayFabTokenProvider : ITokenProvider
    {
        private readonly ILogger<PlayFabTokenProvider> logger;
        private readonly IConfiguration _configuration;
        private readonly IMemoryCache cache;
        private const string MEM_CACHE_PREFIX = "PlayFabTokenProvider";
        /// <summary>
        /// Seconds before a cached token expires absolutely: 3600, or one hour. This lifetime does
        /// not depend on the TokenExpiration in the reply.
        /// </summary>
        private const int MEM_CACHE_EXP = 3600;

        public PlayFabTokenProvider(IConfiguration configuration, ILoggerFactory loggerFactory, IMemoryCache memoryCache)
        {
            logger = loggerFactory.CreateLogger<PlayFabTokenProvider>();
            _configuration = configuration;
            cache = memoryCache;
        }
        public async Task<string> GetAccessToken(string scopes)
        {
            // GetOrCreateAsync stores whatever the factory returns, null included, for the full
            // hour. ResetToken is the way to force a new fetch before then.
            return await cache.GetOrCreateAsync(
                $"PlayFabTokenProvider_{scopes}",
                async cacheEntry =>
                {
                    cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(MEM_CACHE_EXP);
                    return await GetAccessTokenInternal();
                });
        }

        public async Task<string> ResetToken(string scopes)
        {
            try
            {
                // The key built from MEM_CACHE_PREFIX matches the literal key used by the
                // GetOrCreateAsync calls, so this removes the same entry.
                cache.Remove($"{MEM_CACHE_PREFIX}_{scopes}");
            }
            catch { }

            return await cache.GetOrCreateAsync(
                $"PlayFabTokenProvider_{scopes}",
                async cacheEntry =>
                {
                    cacheEntry.AbsoluteExpiration = DateTime.Now.AddSeconds(MEM_CACHE_EXP);
                    return await GetAccessTokenInternal();
                });
        }
        private async Task<string> GetAccessTokenInternal()
        {
            try
            {
                var PlayFabUrl = _configuration.GetSection("Domains").GetValue<string>("Playfab_Url");
                var id = _configuration.GetValue<string>("Playfab_Id");
                var type = _configuration.GetValue<string>("Playfab_Type");
                var secretKey = _configuration.GetValue<string>("Playfab_SecretKey");

                using (var Client = new HttpClient())
                {
                    var req = new HttpRequestMessage(HttpMethod.Post, PlayFabUrl + "/Authentication/GetEntityToken");
                    var content = JsonConvert.SerializeObject(new PlayFabCredentialsModel
                    {
                        id = id,
                        type = type
                    });
                    // The secret key travels in the X-SecretKey header, while the body carries
                    // only the id and type.
                    req.Headers.Add("X-SecretKey", secretKey);
                    req.Content = new StringContent(content, Encoding.UTF8, "application/json");

                    var reqResult = await Client.SendAsync(req);
                    var json = await reqResult.Content.ReadAsStringAsync();

                    return await ExtractToken(reqResult);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("LogError {0}", ex.ToString());
                return null;
            }
        }

        private async Task<string> ExtractToken(HttpResponseMessage resp)
        {
            // A non-success status or an empty body yields null before any JSON parsing.
            if (!resp.IsSuccessStatusCode)
                return null;

            var json = await resp.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                var deserial = JsonConvert.DeserializeObject<PlayFabTokenModel>(json);
                return deserial?.data?.EntityToken;
            }
            catch (Exception ex)
            {
                logger.LogError("LogError {0}", ex.ToString());
            }

            return null;
        }
    }
}
