/*
 * Wraps several remote HTTP services behind async methods: identity, the game API, lending, NFT
 * data, dynamic data, a multiplayer-server API and a fixed analytics endpoint. The constructor
 * reads the base URLs and the game name from configuration into fields that the request methods
 * share. Each request method creates and disposes its own client, from one of the two injected
 * factories or directly, and turns the response into a model, null, an empty object or an
 * OperationResult error, catching exceptions rather than passing them on. Character responses go
 * through CharacterDataToNFTCharacterData, which calls GetPublicData to add a lender's user name.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObreRel.ApiModels;
using ObreRel.ApiModels.Character;
using ObreRel.ApiModels.GameEconomy;
using ObreRel.ApiModels.NFTMetadata;
using ObreRel.TokenFactory;

namespace ObreRel
{
    /// <summary>
    /// Holds only configuration values and injected factories as fields, all assigned in the
    /// constructor; requests keep their state in locals, so no call has to precede another.
    /// </summary>
    public class FentaraClient
    {
        /// <summary>
        /// Shape of one element of the JSON array returned by the identity account/GetPublicData
        /// route; Newtonsoft.Json fills these properties by matching JSON names without regard to
        /// case, and absent fields stay null.
        /// </summary>
        public class PublicUserModel
        {
            public string UserId { get; set; }
            public string UserName { get; set; }
            public string Avatar { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// Kept so CheckToken and IdentityRedirect can read the Identity domain again at call time
        /// instead of using identityUrl.
        /// </summary>
        private readonly IConfiguration config;
        /// <summary>
        /// Source of clients for most routes; CreateClient is called either with no argument or
        /// with a space-separated string such as "client_scope get_users". The string differs from
        /// route to route, so a copied method has to keep its own argument.
        /// </summary>
        private readonly HttpCliWithServerTokenFactory cliFactory;
        /// <summary>
        /// Source of clients for the multiplayer-server routes under playfabUrl and for
        /// DownloadLogsFile.
        /// </summary>
        private readonly HttpCliWithPlayFabTokenFactory playfabCliFactory;
        private readonly ILogger<FentaraClient> logger;
        /// <summary>
        /// Inserted into game API paths as /v2/{gameName}/ or /games/{gameName}/, so it selects
        /// which game's data each such request touches.
        /// </summary>
        private string gameName = String.Empty;
        /// <summary>
        /// Base of the game API; routes are appended after a slash, so a configured value ending in
        /// '/' yields a double slash in the path.
        /// </summary>
        private string baseFentaraUrl = String.Empty;
        /// <summary>
        /// Base of the lending API used by SetListedFromBreeding, SetBreedingFromListed and
        /// GetLendingStats.
        /// </summary>
        private string lendingApiUrl = String.Empty;
        /// <summary>
        /// Base of the NFT data service, read by GetDynamicMetadata and GetNftInfoFromNftDataApi
        /// through the /nfts/{id} route.
        /// </summary>
        private string fentaraNftDataUrl = String.Empty;
        /// <summary>
        /// Base of the identity service for account, auth, connect and report routes; CheckToken
        /// and IdentityRedirect shadow it with a local read of the same key.
        /// </summary>
        private string identityUrl = String.Empty;
        private string playfabUrl = String.Empty;

        /// <summary>
        /// Base of the dynamic data service, used only by GetWeaponDynamicData.
        /// </summary>
        private string dynamicDataApi = String.Empty;

        /// <summary>
        /// Stores the injected dependencies and copies the configured values into fields;
        /// configuration is not consulted again except by CheckToken and IdentityRedirect.
        /// </summary>
        public FentaraClient(IConfiguration configuration,
                           ILoggerFactory loggerFactory,
                           HttpCliWithServerTokenFactory cliFactory,
                           HttpCliWithPlayFabTokenFactory playfabCliFactory)
        {
            this.config = configuration;
            this.cliFactory = cliFactory;
            this.playfabCliFactory = playfabCliFactory;
            this.logger = loggerFactory.CreateLogger<FentaraClient>();

            // Read from a top-level key; a missing key makes GetValue return null, replacing the
            // String.Empty initializer, and game paths then carry an empty segment such as
            // /v2//account.
            gameName = config.GetValue<string>("Game_gamename");

            // All domains come from the "Domains" section; a missing entry leaves its field null,
            // which interpolates as empty text, so the request URL becomes just the route path.
            baseFentaraUrl = config.GetSection("Domains").GetValue<string>("GameApiDomain");
            lendingApiUrl = config.GetSection("Domains").GetValue<string>("LendingApi");
            identityUrl = config.GetSection("Domains").GetValue<string>("Identity");
            playfabUrl = config.GetSection("Domains").GetValue<string>("Playfab_Url");
            fentaraNftDataUrl = config.GetSection("Domains").GetValue<string>("NftDataApi");

            dynamicDataApi = config.GetSection("Domains").GetValue<string>("DynamicDataApi");
        }

        /// <summary>
        /// Looks up one account's public profile by posting a one-element JSON array of ids to the
        /// identity service and returns the first user in the reply. An empty array gives a success
        /// result whose Data is null; a failing status or an exception gives IsError with the body
        /// or the exception message. CharacterDataToNFTCharacterData relies on this for lender
        /// names.
        /// </summary>
        public async Task<OperationResult<PublicUserModel>> GetPublicData(string accountId)
        {
            try
            {
                using var cli = cliFactory.CreateClient("client_scope get_users");

                // The route takes a list, so a single id is wrapped: accountId a1 is sent as the
                // JSON array ["a1"].
                var content = new StringContent( JsonConvert.SerializeObject( new List<string> { accountId } ), Encoding.UTF8, "application/json" );

                var response = await cli.PostAsync( $"{identityUrl}/account/GetPublicData", content );

                var body = await response.Content.ReadAsStringAsync();

                // The body is read before this check so that the error text can be both logged and
                // returned as Message.
                if( !response.IsSuccessStatusCode ) {
                    logger.LogWarning( $"GetPublicData.Error: {response.StatusCode} respose: {body}" );
                    return new OperationResult<PublicUserModel>() { IsError = true, Message = body };
                }

                var users = JsonConvert.DeserializeObject<List<PublicUserModel>>( body );

                // FirstOrDefault keeps only the first profile; any further entries in the reply
                // are discarded.
                return new OperationResult<PublicUserModel>() { Data = users.FirstOrDefault() };
            }
            catch( Exception ex ) {
                logger.LogError( "GetPublicData.Ex {0}", ex );

                return new OperationResult<PublicUserModel>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Posts one serialized event to the fixed analytics collect URL for the given project and
        /// environment and returns the raw response body whether or not the status was a success.
        /// Only an exception yields null, so callers that need the outcome must look at the body.
        /// </summary>
        public async Task<string> SendSingularInfoToUnity(UnityEventDto model, string environmentName, string projectId)
        {
            try
            {
                using var cli = cliFactory.CreateClient();
                // The content type is set on a separate line, giving application/json without a
                // charset parameter on this request.
                var reqContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                // The host is fixed here rather than taken from configuration, and both arguments
                // become path segments.
                var response = await cli.PostAsync($"https://collect.analytics.unity3d.com/api/analytics/collect/v1/projects/{projectId}/environments/{environmentName}", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"SendSingularInfoToUnity: {response.StatusCode} response: {content}");
                }

                return content;
            }
            catch(Exception ex)
            {
                logger.LogError("SendSingularInfoToUnity ex: {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches the not-deleted account list with the caller's own bearer token on a plain
        /// HttpClient instead of a factory client. A failing status yields an empty
        /// AccountDeletedResponse while an exception yields null, so callers have to handle both.
        /// </summary>
        [Obsolete]
        public async Task<AccountDeletedResponse> GetNotDeletedAccounts(string authToken)
        {
            try
            {
                using var cli = new System.Net.Http.HttpClient();
                // Removing "Bearer " lets callers pass either the header value or the bare token:
                // "Bearer abc" and "abc" both end up as the header Bearer abc. Replace removes
                // every occurrence, not only a leading prefix.
                cli.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken.Replace("Bearer ", ""));

                var response = await cli.GetAsync($"{identityUrl}/account/get-not-deleted-accounts");
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"GetNotDeletedAccounts: {response.StatusCode} response: {content}");
                    return new AccountDeletedResponse();
                }

                return JsonConvert.DeserializeObject<AccountDeletedResponse>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("GetNotDeletedAccounts {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Lists users whose profiles changed since dateFrom. A failing status returns an empty
        /// list, but an exception returns null.
        /// </summary>
        public async Task<List<UserInfo>> GetRecentProfileChanges(DateTime dateFrom)
        {
            try
            {
                using var cli = cliFactory.CreateClient("client_scope get_users");

                // The value is formatted as yyyy-MM-dd HH:mm:ss without any zone marker, so its
                // DateTimeKind is not conveyed and the server reads the clock value as given.
                var response = await cli.GetAsync($"{identityUrl}/account/get-recent-changes?utcDate={dateFrom.ToString("yyyy-MM-dd HH:mm:ss")}");
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"RecentProfileChanges: {response.StatusCode} response: {content}");
                    return new List<UserInfo>();
                }

                return JsonConvert.DeserializeObject<List<UserInfo>>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("RecentProfileChanges {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Exchanges a refresh token at the identity token endpoint using a form-encoded
        /// refresh_token grant. On success it marks the result successful and adds an absolute
        /// expiry; on a failing status or an exception it returns a result with success false and
        /// error holding the body or message. A null reply makes the assignment below throw, which
        /// also ends in that error result, so the method does not return null.
        /// </summary>
        public async Task<IdentityRedirect.ConnectTokenOutputParams> RefreshToken(string client_id, string client_secret, string refresh_token)
        {
            try
            {
                using var Client = new System.Net.Http.HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, $"{identityUrl}/connect/token");

                // The grant type is fixed to refresh_token; the three arguments fill the other
                // form fields.
                string @params = $"client_id={client_id}&client_secret={client_secret}&grant_type=refresh_token&refresh_token={refresh_token}";

                request.Content = new StringContent(@params, Encoding.UTF8, "application/x-www-form-urlencoded");

                // The clock is read before the request is sent, so network time counts against the
                // token's lifetime and the computed expiry errs early rather than late.
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                var response = await Client.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"RefreshToken: {response.StatusCode} response: {content}");
                    return new IdentityRedirect.ConnectTokenOutputParams()
                    {
                        error = content,
                        success = false
                    };
                }

                var result = JsonConvert.DeserializeObject<IdentityRedirect.ConnectTokenOutputParams>(content);

                result.success = true;
                // expires_in is a lifetime in seconds, so with now = 1000 and expires_in = 3600
                // the absolute expiry becomes 4600 in Unix seconds.
                result.expiration_time_utc = result.expires_in + now;
                return result;
            }
            catch (Exception ex)
            {
                logger.LogError("RefreshToken {0}", ex);
                return new IdentityRedirect.ConnectTokenOutputParams()
                {
                    error = ex.Message,
                    success = false
                };
            }
        }

        /// <summary>
        /// Changes the current user's name by a GET to the identity service with the caller's
        /// bearer token and the name as a query value. Failures give success false with the body or
        /// exception message; a successful body is returned as the service sent it, so its success
        /// flag comes from the service.
        /// </summary>
        public async Task<UpdateUsernameResult> UpdateUsername(string username, string authToken)
        {
            try
            {
                using var cli = new HttpClient();
                // Same "Bearer " stripping as GetNotDeletedAccounts, so either form of the token
                // is accepted.
                cli.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken.Replace("Bearer ", ""));

                var response = await cli.GetAsync($"{identityUrl}/account/update-username-from-game?username={username}");
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"UpdateUsername: {response.StatusCode} response: {content}");

                    return new UpdateUsernameResult()
                    {
                        error = content,
                        success = false
                    };
                }

                return JsonConvert.DeserializeObject<UpdateUsernameResult>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("UpdateUsername {0}", ex);

                return new UpdateUsernameResult()
                {
                    error = ex.Message,
                    success = false
                };
            }
        }

        /// <summary>
        /// Asks the identity service to create a guest account with the given redirect URL,
        /// nickname and email, timing the call for the logs. The reply body is deserialized whether
        /// the status was a success or not, so on failure the caller gets whatever the error body
        /// maps to; an exception gives null.
        /// </summary>
        public async Task<GuestAccountInfo> CreateGuestAccount(string redirectUrl, string nickname, string email)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope get_users"))
                {
                    // The stopwatch starts before the request, so the logged milliseconds cover
                    // sending the request and reading the whole body.
                    var stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    var response = await cli.GetAsync($"{identityUrl}/auth/create-guest?redirectUrl={redirectUrl}&username={nickname}&email={email}");
                    var content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"CreateGuestAccount: {response.StatusCode} time: {stopWatch.ElapsedMilliseconds}ms respose: {content}");
                    }
                    else
                    {
                        logger.LogWarning($"CreateGuestAccount identity time: {stopWatch.ElapsedMilliseconds}ms");
                    }

                    // The full response text is logged at warning level on both the success and
                    // failure paths.
                    logger.LogWarning("CreateAccResp: " + content);
                    return JsonConvert.DeserializeObject<GuestAccountInfo>(content);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("CreateGuestAccount {0}", ex);
                return null;
            }

        }

        /// <summary>
        /// Resolves an email to a user id on the identity service. The body is returned as raw text
        /// without JSON parsing, so the id arrives exactly as the service writes it; a failing
        /// status and an exception both give null.
        /// </summary>
        public async Task<string> GetUserIdByEmail(string email)
        {
            try
            {
                using var cli = cliFactory.CreateClient("client_scope get_users");

                var response = await cli.GetAsync($"{identityUrl}/auth/get-user-id-by-email?email={email}");
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError($"GetUserIdByEmail unsuccessful: {response.StatusCode} respose: {content} for email: {email}");
                    return null;
                }

                return content;
            }
            catch (Exception ex)
            {
                logger.LogError("GetUserIdByEmail {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Sets or clears a lock through the game API's settings/lock-crt-decrease route. Returns
        /// true only for a success status; a failing status or an exception both give false, so
        /// false does not say whether the lock state changed.
        /// </summary>
        public async ValueTask<bool> LockCrownsBurnOperations(bool isLock)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                // PostAsJsonAsync serializes with System.Text.Json, so the body is {"isLock":true}
                // or {"isLock":false}, keeping the anonymous property name as written.
                var response = await cli.PostAsJsonAsync($"{baseFentaraUrl}/settings/lock-crt-decrease", new { isLock });
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError($"LockCrownsBurnOperations: { response.StatusCode } respose: {content}");
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                logger.LogError("LockCrownsBurnOperations {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the game API whether a user is in the affected list and returns its is_affected
        /// flag. Any failure also gives false, so false means either not affected or not known.
        /// </summary>
        public async ValueTask<bool> CheckIfUserIsEvicted(string userId)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                var response = await cli.GetAsync($"{baseFentaraUrl}/v2/{gameName}/account/affected/{userId}");
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError($"CheckIfUserIsEvicted: { response.StatusCode } respose: {content}");
                    return false;
                }

                // A body that deserializes to null makes this member access throw, which the catch
                // again turns into false.
                return JsonConvert.DeserializeObject<CheckIfUserIsEvictedResp>(content).is_affected;
            }
            catch (Exception ex)
            {
                logger.LogError("CheckIfUserIsEvicted {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as LockCrownsBurnOperations but on settings/lock-nft-mint: true only for a
        /// success status, false for a failing status or an exception.
        /// </summary>
        public async ValueTask<bool> LockWeaponMintOperations(bool isLock)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                var response = await cli.PostAsJsonAsync($"{baseFentaraUrl}/settings/lock-nft-mint", new { isLock });
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError($"LockWeaponMintOperations: { response.StatusCode } respose: {content}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("LockWeaponMintOperations {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Lists multiplayer build summaries through a client from playfabCliFactory. A failing
        /// status yields an empty BuildSummaryModel while an exception yields null.
        /// </summary>
        public async Task<BuildSummaryModel> GetBuildSummaries()
        {
            try
            {
                using var cli = playfabCliFactory.CreateClient();

                // The route is called with an empty body labelled application/json, so no filter
                // or paging values are sent.
                var reqContent = new StringContent("", Encoding.UTF8);
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{playfabUrl}/MultiplayerServer/ListBuildSummariesV2", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"ListBuildSummariesV2: {response.StatusCode} respose: {content}");
                    return new BuildSummaryModel();
                }

                return JsonConvert.DeserializeObject<BuildSummaryModel>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("ListBuildSummariesV2 {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches one build alias by id; a failing status and an exception both give null, and the
        /// alias id is included in the warning for tracing.
        /// </summary>
        public async Task<PlayFabBuildAlias> GetBuildAlias(string aliasId)
        {
            try
            {
                using var cli = playfabCliFactory.CreateClient();

                var body = new { AliasId = aliasId };
                var reqContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{playfabUrl}/MultiplayerServer/GetBuildAlias", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"GetBuildAlias: {response.StatusCode} response: {content} aliasId: {aliasId}");
                    return null;
                }

                return JsonConvert.DeserializeObject<PlayFabBuildAlias>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("GetBuildAlias {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Lists archived multiplayer servers for one build and region. SkipToken is forwarded
        /// unchanged, so paging is driven by the caller passing back the token from a previous
        /// page; a null token serializes as JSON null.
        /// </summary>
        public async Task<MultiplayerServerModel> GetArchivedServers(string buildId, string region, string skipToken)
        {
            try
            {
                using var cli = playfabCliFactory.CreateClient();

                var body = new { BuildId = buildId, Region = region, SkipToken = skipToken };
                var reqContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{playfabUrl}/MultiplayerServer/ListArchivedMultiplayerServers", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"ListArchivedMultiplayerServers: {response.StatusCode} respose: {content} buildId: {buildId} region: {region} skipToken: {skipToken}");
                    return null;
                }

                return JsonConvert.DeserializeObject<MultiplayerServerModel>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("ListArchivedMultiplayerServers {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Requests the log location of one server. The body property is written serverId in lower
        /// camel case, unlike the PascalCase bodies of the other multiplayer calls; failure gives
        /// null.
        /// </summary>
        public async Task<ServerLogsModel> GetServerLogs(string serverId)
        {
            try
            {
                using var cli = playfabCliFactory.CreateClient();

                var body = new { serverId = serverId };
                var reqContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{playfabUrl}/MultiplayerServer/GetMultiplayerServerLogs", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"GetMultiplayerServerLogs: {response.StatusCode} respose: {content} serverId: {serverId}");
                    return null;
                }

                return JsonConvert.DeserializeObject<ServerLogsModel>(content);
            }
            catch (Exception ex)
            {
                logger.LogError("GetMultiplayerServerLogs {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads a file from an absolute URL into logsDir and returns the full local path, or
        /// null on a failing status or an exception. The file takes its name from the last URL path
        /// segment: .../logs/server1.zip?x=1 becomes logsDir/server1.zip, because the query is not
        /// part of Segments. FileMode.Create overwrites an existing file with that name.
        /// </summary>
        public async Task<string> DownloadLogsFile(string logsFileUrl, string logsDir)
        {
            try
            {
                using var cli = playfabCliFactory.CreateClient();

                // UriKind.Absolute makes a relative URL throw here, which the catch turns into
                // null; any base address on the factory client plays no part.
                Uri fileUri = new Uri(logsFileUrl, UriKind.Absolute);

                var response = await cli.GetAsync(fileUri);
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning($"DownloadLogsFile: {response.StatusCode} logsFileUrl: {logsFileUrl}");
                    return null;
                }

                string fileName = System.IO.Path.Combine(logsDir, fileUri.Segments.LastOrDefault());

                // The path is returned only after CopyToAsync finishes; leaving the using block
                // then closes the file so the caller can open it.
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);

                    return fileName;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("DownloadLogsFile {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Sends an NFT reward request to the game API and returns the per-reward results. A
        /// failing status is returned as IsError with the body but is not logged; exceptions are
        /// logged and returned with their message.
        /// </summary>
        public async Task<OperationResult<List<RewardsResponseModel>>> SendNftRewards(NftRewardDto reward)
        {
            try
            {
                using var cli = cliFactory.CreateClient("client_scope rewards_write sign_reward_item");

                // JsonContent.Create serializes reward with System.Text.Json while the reply is
                // parsed with Newtonsoft.Json, so the request and the reply follow the naming
                // rules of two different serializers.
                var reqContent = System.Net.Http.Json.JsonContent.Create(reward);
                // Replacing the header drops the charset parameter that JsonContent sets, leaving
                // plain application/json.
                reqContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{baseFentaraUrl}/games/{gameName}/nft-rewards-v2", reqContent);
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    return new OperationResult<List<RewardsResponseModel>>() { IsError = true, Message = content };
                }

                var result = JsonConvert.DeserializeObject<List<RewardsResponseModel>>(content);
                return new OperationResult<List<RewardsResponseModel>>() { Data = result };
            }
            catch (Exception ex)
            {
                logger.LogError("SendNftRewards {0}", ex.ToString());
                return new OperationResult<List<RewardsResponseModel>>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Posts the balance query model to the game API with the requested types in the query
        /// string and returns the player's items. The caller's cancellation token covers the send
        /// but not the body read; failures set IsError with the body text or the full exception
        /// text.
        /// </summary>
        public async Task<OperationResult<List<PlayerItemResult>>> GetUserSftsAndTokensByApi(
            GetUserSftsAndTokensDto model,
            string types,
            CancellationToken cancellationToken)
        {
            // The result object is created before the try so the status branch and the catch fill
            // the same instance.
            var result = new OperationResult<List<PlayerItemResult>>();
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/account/balance?type={types}", content, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError($"GetUserSftsAndTokensByApi. Ex: {responseMessage}");
                        result.IsError = true;
                        result.Message = responseMessage;
                        return result;
                    }

                    result.Data = JsonConvert.DeserializeObject<List<PlayerItemResult>>(responseMessage);
                    result.IsError = false;

                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"GetUserSftsAndTokensByApi. Ex: {ex}");
                result.IsError = true;
                result.Message = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// Posts dynamic stat changes for one character to the update route. On success DynamicData
        /// holds the parsed reply and IsOk is true; a failing status gives IsOk false with the
        /// body, and an exception gives the full exception text. SetNftDynamicDataStats does the
        /// same against the set route.
        /// </summary>
        public async Task<UpdateNftDataStatsResponse> UpdateNftDynamicDataStats(string nftId, NftDynamicData model, CancellationToken cancellationToken = default)
        {
            var result = new UpdateNftDataStatsResponse();
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var requestModel = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                    requestModel.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/characters/update/{nftId}", requestModel, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError($"UpdateNftDynamicDataStats. Ex: {responseMessage}");
                        result.IsOk = false;
                        result.Message = responseMessage;
                        return result;
                    }
                    result.DynamicData = JsonConvert.DeserializeObject<UpdateNftDataResponseModel>(responseMessage);
                    result.IsOk = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"UpdateNftDynamicDataStats. Ex: {ex}");
                result.IsOk = false;
                result.Message = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// Borrows a lending offer for the calling user until endTimestamp, using the caller's
        /// access token as bearer on a plain HttpClient. Returns the borrow entity, or null on a
        /// failing status, a null body or an exception; nftId is used only in log messages.
        /// </summary>
        public async Task<BorrowEntityDto> LendingBorrowNftByApi(string access_token, int offer_id, int endTimestamp, string nftId, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = new HttpClient())
                {
                    // Unlike the methods that strip a "Bearer " prefix, the token is passed
                    // unchanged, so it has to be the bare token.
                    cli.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", access_token);
                    var response = await cli.GetAsync($"{baseFentaraUrl}/v2/{gameName}/lending/borrow/{offer_id}?endTime={endTimestamp}", cancellationToken);

                    if (!response.IsSuccessStatusCode)
                    {
                        // A 401 is logged without reading the body; other failures log the status
                        // and the body before returning null.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            logger.LogError("LendingBorrowNftByApi unauthorized");
                        }
                        else
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            logger.LogError($"LendingBorrowNftByApi error code: {response.StatusCode}, error {content}");
                        }
                        return null;
                    }

                    var borrowEntity = JsonConvert.DeserializeObject<BorrowEntityDto>(await response.Content.ReadAsStringAsync());
                    if (borrowEntity == null)
                    {
                        logger.LogError($"LendingBorrowNftByApi lending offer response was null, offer: {offer_id}, end time: {endTimestamp}, nft: {nftId}");
                        return null;
                    }

                    // A createdAt later than the current UTC time is only logged, with microsecond
                    // timestamps; the entity is still returned. The comparison treats createdAt as
                    // a UTC value.
                    if (borrowEntity.createdAt != null && borrowEntity.createdAt > DateTime.UtcNow)
                    {
                        logger.LogError($"LendingBorrowNftByApi error after borrowing offer {offer_id}, characterId {nftId}, timestamp - {DateTime.UtcNow:MM/dd/yyyy HH:mm:ss.ffffff}, createdAt - {borrowEntity.createdAt:MM/dd/yyyy HH:mm:ss.ffffff}");
                    }

                    return borrowEntity;
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"LendingBorrowNftByApi exception: {ex}");
                return null;
            }
            
        }

        /// <summary>
        /// Posts the offer filter model to the game API and returns the offers. A 401 and other
        /// failures both give null, but 401 is checked first so it logs a distinct message without
        /// reading the body.
        /// </summary>
        public async Task<List<LendingOfferDto>> LendingGetOffersByApi(GetLendingOffersModel model, CancellationToken cancellationToken)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/lending/offers", content, cancellationToken);

                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        logger.LogError("LendingGetOffersByApi unauthorized");
                        return null;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<List<LendingOfferDto>>(await response.Content.ReadAsStringAsync());
                        return result;
                    }

                    var responseMessage = await response.Content.ReadAsStringAsync();
                    logger.LogError("LendingGetOffersByApi error " + responseMessage);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("LendingGetOffersByApi {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Posts wl to the identity report route and returns the account info rows, or null on a
        /// 401, another failing status or an exception; only the 401 case is not logged.
        /// </summary>
        [Obsolete]
        public async Task<List<ReportUserModel>> GetWhitelistedAccountsInfoByApi(string wl, CancellationToken cancellationToken)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("get_users"))
                {
                    // SerializeObject on a string produces a JSON string literal, so wl abc is
                    // sent as the quoted JSON text "abc".
                    var content = new StringContent(JsonConvert.SerializeObject(wl), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{identityUrl}/report/get-whitelisted-account-info", content, cancellationToken);

                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        return null;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<List<ReportUserModel>>(await response.Content.ReadAsStringAsync());
                        return result;
                    }

                    var responseMessage = await response.Content.ReadAsStringAsync();
                    logger.LogError("GetWhitelistedAccountsInfoByApi error: " + responseMessage);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetWhitelistedAccountsInfoByApi LogError {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Lists every character a user holds, with lending details, by posting the user id to the
        /// game API and mapping each item through CharactersDataToNFTCharacterData. Returns null on
        /// a failing status or an exception.
        /// </summary>
        public async Task<List<NFTCharacterData>> GetAllUserNftsWithInfoByApi(string userId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Comparing with default also matches CancellationToken.None, so a caller passing
                // None gets the same 10-second limit. The limit covers only this request, not the
                // GetPublicData calls made during mapping.
                if (cancellationToken == default)
                {
                    var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    cancellationToken = tokenSource.Token;
                }

                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var body = new { userId };
                    var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/account/balance/characters", content, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetAllUserNftsWithInfoByApi " + responseMessage);
                        return null;
                    }

                    // A body of [] gives an empty list. Mapping runs one character at a time, and
                    // each borrowed or lent character adds a GetPublicData round trip, so response
                    // time grows with those counts.
                    var nftIdFlat = JsonConvert.DeserializeObject<List<CharacterDto>>(responseMessage);

                    return await CharactersDataToNFTCharacterData(nftIdFlat);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetAllUserNftsWithInfoByApi " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns only the short form of the user's characters from the ids route, with no
        /// mapping, so it makes none of the GetPublicData calls that GetAllUserNftsWithInfoByApi
        /// makes.
        /// </summary>
        public async Task<OperationResult<List<NFTCharacterShortData>>> GetAllUserNftsShortInfoByApi(string userId, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var body = new { userId };
                    var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/account/balance/characters/ids", content, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"GetAllUserNftsShortInfoByApi {response.StatusCode} response: {responseMessage}");
                        return new OperationResult<List<NFTCharacterShortData>>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<List<NFTCharacterShortData>>(responseMessage);
                    return new OperationResult<List<NFTCharacterShortData>>() { IsError = false, Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetAllUserNftsShortInfoByApi " + ex.Message);
                return new OperationResult<List<NFTCharacterShortData>>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Reads one page of affected users; page and size pass into the query unchanged, so their
        /// numbering base and limits are those of the game API.
        /// </summary>
        public async Task<OperationResult<List<Web3BannedUser>>> GetWeb3BannedUsers(int page, int size, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var response = await cli.GetAsync($"{baseFentaraUrl}/v2/{gameName}/account/affected?page={page}&size={size}", cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"GetWeb3BannedUsers {response.StatusCode} response: {responseMessage}");
                        return new OperationResult<List<Web3BannedUser>>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<List<Web3BannedUser>>(responseMessage);
                    return new OperationResult<List<Web3BannedUser>>() { IsError = false, Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetWeb3BannedUsers " + ex.Message);
                return new OperationResult<List<Web3BannedUser>>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Resets one user's status through account/reset-status; success carries no data, only
        /// IsError false.
        /// </summary>
        public async Task<OperationResult> UnbanWeb3User(string userId, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var body = new { userId };
                    // System.Text.Json writes the anonymous object as {"userId":"..."}.
                    var response = await cli.PostAsJsonAsync($"{baseFentaraUrl}/v2/{gameName}/account/reset-status", body, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"UnbanWeb3User {response.StatusCode} response: {responseMessage}");
                        return new OperationResult() { IsError = true, Message = responseMessage };
                    }

                    return new OperationResult() { IsError = false };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("UnbanWeb3User " + ex.Message);
                return new OperationResult() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Posts a list of user ids to account/drop and returns the entries the game API reports
        /// back. The body is {"users":[...]}, and an empty list is sent as it is.
        /// </summary>
        public async Task<OperationResult<List<Web3BannedUser>>> BanWeb3Users(List<string> users, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var body = new { users };
                    var response = await cli.PostAsJsonAsync($"{baseFentaraUrl}/v2/{gameName}/account/drop", body, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"BanWeb3Users {response.StatusCode} response: {responseMessage}");
                        return new OperationResult<List<Web3BannedUser>>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<List<Web3BannedUser>>(responseMessage);
                    return new OperationResult<List<Web3BannedUser>>() { IsError = false, Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("BanWeb3Users " + ex.Message);
                return new OperationResult<List<Web3BannedUser>>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Asks the game API for a numeric ownership status of a character by owner and returns it,
        /// or null when the status or the call fails, so null means the status is unknown.
        /// </summary>
        public async Task<int?> CheckNftOwnershipStatusByApi(string userId, string nftId)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var body = new { ownerId = userId, characterId = nftId };
                    var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    // The 10-second limit is local to this call; the method takes no caller token.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/account/balance/character/check", content, cts.Token);
                    var responseMessage = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("CheckNftOwnershipStatusByApi " + responseMessage);
                        return null;
                    }

                    // The reply must be a bare JSON number; any other body throws and becomes null
                    // in the catch.
                    var result = JsonConvert.DeserializeObject<int>(responseMessage);
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("CheckNftOwnershipStatusByApi " + ex.Message);
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Moves a lending offer to listed on the lending API with a GET under a 10-second limit.
        /// Its client is created with "manage_items" while SetBreedingFromListed uses
        /// "client_scope", so the two directions use different client arguments.
        /// </summary>
        public async Task<OperationResult> SetListedFromBreeding(int offerId)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("manage_items"))
                {
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                    var response = await cli.GetAsync($"{lendingApiUrl}/nfts/move-to-listed/{offerId}", cts.Token);
                    var responseMessage = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("SetListedFromBreeding " + responseMessage);
                        return new OperationResult() { IsError = true, Message = responseMessage };
                    }

                    return new OperationResult() { IsError = false };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("SetListedFromBreeding " + ex.Message);
                Console.WriteLine(ex.Message);
                return new OperationResult() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Moves a lending offer into breeding; same flow and time limit as SetListedFromBreeding
        /// but on the move-to-breeding route.
        /// </summary>
        public async Task<OperationResult> SetBreedingFromListed(int offerId)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                    var response = await cli.GetAsync($"{lendingApiUrl}/nfts/move-to-breeding/{offerId}", cts.Token);
                    var responseMessage = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("SetBreedingFromListed " + responseMessage);
                        return new OperationResult() { IsError = true, Message = responseMessage };
                    }

                    return new OperationResult() { IsError = false };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("SetBreedingFromListed " + ex.Message);
                Console.WriteLine(ex.Message);
                return new OperationResult() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Reply of CheckIfUserIsEvicted; the snake_case property name matches the JSON field
        /// directly.
        /// </summary>
        public class CheckIfUserIsEvictedResp
        {
            public bool is_affected { get; set; }
        }

        /// <summary>
        /// Reads lending and borrowing counters between two dates from the lending API with a plain
        /// HttpClient that sends no authorization header, under a 10-second limit.
        /// </summary>
        public async Task<OperationResult<GetLendingStatsResp>> GetLendingStats(DateTime startDate, DateTime endDate)
        {
            try
            {
                using (var cli = new HttpClient())
                {
                    // In a custom format Z is not a specifier, so it is copied literally, giving
                    // the date digits, then Z, then the time, with no T between them; the
                    // invariant culture keeps the separators fixed. The DateTime values are
                    // written as held, without conversion to UTC.
                    string url = $"{lendingApiUrl}/utils/lending-stats?" +
                        $"start_date={startDate.ToString("yyyy-MM-ddZHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}" +
                        $"&end_date={endDate.ToString("yyyy-MM-ddZHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}";
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                    var response = await cli.GetAsync(url, cts.Token);
                    var responseMessage = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetLendingStats " + responseMessage);
                        return new OperationResult<GetLendingStatsResp>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<GetLendingStatsResp>(responseMessage);
                    return new OperationResult<GetLendingStatsResp>() { IsError = false, Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetLendingStats " + ex.Message);
                Console.WriteLine(ex.Message);
                return new OperationResult<GetLendingStatsResp>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Counters returned by the lending-stats route; property names match the JSON fields
        /// exactly, and absent fields stay 0.
        /// </summary>
        public class GetLendingStatsResp
        {
            public int public_lendings_created { get; set; }
            public int public_lendings_unlisted { get; set; }
            public int public_lendings_withdrawn { get; set; }
            public int direct_lendings_created { get; set; }
            public int direct_lendings_unlisted { get; set; }
            public int direct_lendings_withdrawn { get; set; }

            public int public_borrow_started_count { get; set; }
            public int public_borrow_ended_count { get; set; }
            public int direct_borrow_started_count { get; set; }
            public int direct_borrow_ended_count { get; set; }
        }

        /// <summary>
        /// Game-side view of one character, built by CharacterDataToNFTCharacterData.
        /// CurrentBorrowInfo and CurrentLendInfo are set from the source isBorrowed and isLended
        /// flags and stay null otherwise.
        /// </summary>
        public class NFTCharacterData
        {
            public NFTBorrowedInfo CurrentBorrowInfo { get; set; }

            public NFTLendedInfo CurrentLendInfo { get; set; }


            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Dna { get; set; }
            public bool Genesis { get; set; }

            /// <summary>
            /// Defaults to true; GetEnumCharacterType returns Free when it is false, so a character
            /// with IsNft false gets no rarity class.
            /// </summary>
            public bool IsNft { get; set; } = true;


            public string ImageURL { get; set; }


            public int Level { get; set; }

            public int CharacterToken { get; set; }

            public int TalentPoints { get; set; }

            public int TalentLearnCount { get; set; }
            public int TalentLearnCount2 { get; set; }
            public int TalentLearnCount3 { get; set; }

            /// <summary>
            /// These start as empty lists, but the mapping replaces Attributes with the source
            /// metadata list, which can be null; GetEnumCharacterType, GetPerk1 and GetPerk2 check
            /// Attributes for null.
            /// </summary>
            public List<NFTAttribute> Attributes { get; set; } = new List<NFTAttribute>();
            public List<NFTStat> StatsList { get; set; } = new List<NFTStat>();
            public List<NFTStat> PerkList { get; set; } = new List<NFTStat>();

            public int ArenaLadderId { get; set; }
            public int ArenaTrophies { get; set; }

            [Obsolete]
            public decimal DailyEnergyLimit { get; set; }

            [Obsolete]
            public int Energy { get; set; }

            [Obsolete]
            public int RerollCount { get; set; }

            [Obsolete]
            public DateTime? LastUtcEnergyUpdated { get; set; }

            [Obsolete]
            public string EnergyDecreaseSession_Id { get; set; }

            /// <summary>
            /// Returns the value of the first attribute whose trait_type is exactly "Species", or
            /// null when none matches; the match is case-sensitive.
            /// </summary>
            public string GetSpecies()
            {
                return Attributes
                       .Where(x => x.trait_type == "Species")
                       .Select(x => x.value)
                       .FirstOrDefault();
            }

            /// <summary>
            /// Derives the rarity tier from the "Rarity Class" attribute, falling back to Free when
            /// attributes are missing, the character is not an NFT, the attribute is absent or
            /// empty, or the text does not parse. "Gold" gives Gold (2); "gold" gives Free because
            /// this TryParse overload is case-sensitive.
            /// </summary>
            public EnumCharacterType GetEnumCharacterType()
            {
                if (Attributes == null)
                    return EnumCharacterType.Free;

                if (!IsNft)
                    return EnumCharacterType.Free;

                var rarityClassStr = Attributes
                    .Where(x => x.trait_type == "Rarity Class")
                    .Select(x => x.value)
                    .FirstOrDefault();

                if (String.IsNullOrEmpty(rarityClassStr))
                    return EnumCharacterType.Free;

                // Enum.TryParse also accepts numeric text, so "3" yields Epic and a number with no
                // named member passes through as that raw value.
                if (!Enum.TryParse(rarityClassStr, out EnumCharacterType rarityClass))
                    return EnumCharacterType.Free;

                return rarityClass;
            }

            /// <summary>
            /// Maps a talent category to its counter: 1, 2 and 3 pick TalentLearnCount,
            /// TalentLearnCount2 and TalentLearnCount3; any other category, such as 0 or 4, gives
            /// 0.
            /// </summary>
            public int GetTalentLearnCount(int category)
            {
                return category switch
                {
                    1 => TalentLearnCount,
                    2 => TalentLearnCount2,
                    3 => TalentLearnCount3,
                    _ => 0
                };
            }

            /// <summary>
            /// Prefers the name of the first PerkList entry and falls back to the "Perk 1"
            /// attribute when the list is null or empty or that name is null; gives null when
            /// neither exists.
            /// </summary>
            public string GetPerk1()
            {
                return PerkList?.FirstOrDefault()?.name ?? Attributes?.FirstOrDefault(x => x.trait_type == "Perk 1")?.value;
            }

            /// <summary>
            /// Same as GetPerk1 for the second slot: PerkList's second entry, or else the "Perk 2"
            /// attribute. With a one-entry PerkList, Skip(1) finds nothing, so the attribute is
            /// used.
            /// </summary>
            public string GetPerk2()
            {
                return PerkList?.Skip(1).FirstOrDefault()?.name ?? Attributes?.FirstOrDefault(x => x.trait_type == "Perk 2")?.value;
            }
        }

        /// <summary>
        /// Reply element of the characters/ids route used by GetAllUserNftsShortInfoByApi; it
        /// carries only borrow and lend flags instead of full lending details.
        /// </summary>
        public class NFTCharacterShortData
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string Url { get; set; }

            public bool IsLended { get; set; }

            public bool IsBorrowed { get; set; }
        }

        /// <summary>
        /// One entry from the affected-users and drop routes; ban_timestamp is parsed by
        /// Newtonsoft.Json from the JSON date text.
        /// </summary>
        public class Web3BannedUser
        {
            public string user_id { get; set; }
            public DateTime ban_timestamp { get; set; }
        }

        /// <summary>
        /// Queries balances filtered by users, collections and nonces with from/size paging and
        /// returns the parsed reply. A failing status, a null reply and an exception all give an
        /// empty BalancesResponseDto, so an empty object does not distinguish no data from an
        /// error.
        /// </summary>
        public async Task<BalancesResponseDto> GetAllBalances(string users, string collections, string nonces, long? from, long? size)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    // ParseQueryString(string.Empty) gives a collection whose ToString escapes
                    // each value and joins the pairs with &, so filter text with special
                    // characters is sent escaped.
                    var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    queryString["users"] = users;
                    queryString["collections"] = collections;
                    queryString["nonces"] = nonces;
                    // A null from or size becomes empty text through Nullable ToString, so the
                    // pair is sent as from= with an empty value rather than being left out.
                    queryString["from"] = from.ToString();
                    queryString["size"] = size.ToString();
                    var queryFilters = queryString.ToString();

                    var response = await cli.GetAsync($"{baseFentaraUrl}/get-all-balances?{queryFilters}");
                    string content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetAllBalances {0}", new object[] { content });
                        return new BalancesResponseDto();
                    }

                    var getAllBalancesResult = JsonConvert.DeserializeObject<BalancesResponseDto>(content);

                    // A literal null body deserializes to null; returning an empty object instead
                    // spares callers a null check.
                    if (getAllBalancesResult == null)
                    {
                        logger.LogWarning("GetAllBalances no balance were found");
                        return new BalancesResponseDto();
                    }
                    return getAllBalancesResult;
                }
            }
            catch(Exception ex)
            {
                logger.LogError("GetAllBalances {0}", new object[] { ex.ToString() });
                return new BalancesResponseDto();
            }
        }

        /// <summary>
        /// Posts the transfer model to the game API's nft/transfer route under a 10-second limit
        /// and returns the transfer result; failures give IsError with the body or the exception
        /// message.
        /// </summary>
        public async Task<OperationResult<TransferNftResponseDto>> TransferNewNftToUser(NewCharacterTransferDto model)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items");
                // The time-limit source is created inline, so this call cannot take a caller's
                // cancellation.
                var response = await cli.PostAsJsonAsync($"{baseFentaraUrl}/nft/transfer", model, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                var responseMessage = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError("TransferNewNftToUser " + responseMessage);
                    return new OperationResult<TransferNftResponseDto>() { IsError = true, Message = responseMessage };
                }

                var result = JsonConvert.DeserializeObject<TransferNftResponseDto>(responseMessage);
                return new OperationResult<TransferNftResponseDto>() { Data = result };
            }
            catch (Exception ex)
            {
                logger.LogError("TransferNewNftToUser exception: " + ex.Message);
                return new OperationResult<TransferNftResponseDto>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Burns weapon NFTs through games/{gameName}/nfts/burn with a client created for
        /// "burn_item" under a 10-second limit; success returns an OperationResult with no fields
        /// set.
        /// </summary>
        public async Task<OperationResult> DismantleNftWeapon(WeaponsDismantleDto model)
        {
            try
            {
                using var cli = cliFactory.CreateClient("burn_item");

                var requestModel = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                requestModel.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{baseFentaraUrl}/games/{gameName}/nfts/burn", requestModel, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                var responseMessage = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError("DismantleNftWeapon " + responseMessage);
                    return new OperationResult() { IsError = true, Message = responseMessage };
                }

                return new OperationResult();
            }
            catch (Exception ex)
            {
                logger.LogError("DismantleNftWeapon exception: " + ex.Message);
                return new OperationResult() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Mints a weapon through games/{gameName}/nfts/generate with a client created for
        /// "rewards_write" under a 10-second limit and returns the parsed mint reply.
        /// </summary>
        public async Task<OperationResult<WeaponMintResponseDto>> MintNftWeapon(WeaponMintDto model)
        {
            try
            {
                using var cli = cliFactory.CreateClient("rewards_write");

                var requestModel = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                requestModel.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await cli.PostAsync($"{baseFentaraUrl}/games/{gameName}/nfts/generate", requestModel, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                var responseMessage = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogError("MintNftWeapon " + responseMessage);
                    return new OperationResult<WeaponMintResponseDto>() { IsError = true, Message = responseMessage };
                }

                var result = JsonConvert.DeserializeObject<WeaponMintResponseDto>(responseMessage);
                return new OperationResult<WeaponMintResponseDto>() { Data = result };
            }
            catch (Exception ex)
            {
                logger.LogError("MintNftWeapon exception: " + ex.Message);
                return new OperationResult<WeaponMintResponseDto>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Loads one character from the game API and maps it the same way as the list call,
        /// including the lender-name lookup for borrowed or lent characters; a failing status, a
        /// null body or an exception gives null.
        /// </summary>
        public async Task<NFTCharacterData> GetNftDataByApi(string nftId, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("client_scope"))
                {
                    var response = await cli.GetAsync($"{baseFentaraUrl}/v2/{gameName}/characters/{nftId}", cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetNftDataByApi " + responseMessage);
                        return null;
                    }

                    var result = JsonConvert.DeserializeObject<CharacterDto>(responseMessage);

                    // A reply of null deserializes to null, and the mapper returns null for it.
                    return await CharacterDataToNFTCharacterData(result);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetNftDataByApi " + ex.Message);
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same request shape as UpdateNftDynamicDataStats but on characters/set; its error results
        /// carry only the exception message, not the full exception text.
        /// </summary>
        public async Task<UpdateNftDataStatsResponse> SetNftDynamicDataStats(string nftId, NftDynamicData model, CancellationToken cancellationToken = default)
        {
            var result = new UpdateNftDataStatsResponse();
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var requestModel = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8);
                    requestModel.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/v2/{gameName}/characters/set/{nftId}", requestModel, cancellationToken);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError($"SetNftDynamicDataStats. Ex: {responseMessage}");
                        return new UpdateNftDataStatsResponse { IsOk = false, Message = responseMessage };
                    }
                    result.DynamicData = JsonConvert.DeserializeObject<UpdateNftDataResponseModel>(responseMessage);
                    result.IsOk = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"SetNftDynamicDataStats. Ex: {ex.Message}");
                return new UpdateNftDataStatsResponse { IsOk = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Reads an NFT from the NFT data service without authorization and returns the dynamicData
        /// of its first gameData entry. A missing or empty gameData list gives IsError with the
        /// message "No data"; when there are several entries only the first is used.
        /// </summary>
        public async Task<OperationResult<NftDynamicData>> GetDynamicMetadata(string nftId)
        {
            try
            {
                using (var cli = new HttpClient())
                {
                    var response = await cli.GetAsync($"{fentaraNftDataUrl}/nfts/{nftId}");

                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"GetDynamicMetadata {response.StatusCode} response: {responseMessage}");
                        return new OperationResult<NftDynamicData>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<NftData>(responseMessage);
                    // The null-conditional chain makes a null result or null gameData compare as
                    // false, so both reach the "No data" branch.
                    if (result?.gameData?.Count > 0)
                    {
                        var dynamicData = result.gameData.First().dynamicData;
                        return new OperationResult<NftDynamicData>() { Data = dynamicData };
                    }

                    // Reached when the service replies with a success status but no gameData
                    // entries.
                    return new OperationResult<NftDynamicData>() { IsError = true, Message = "No data" };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetDynamicMetadata " + ex.Message);
                return new OperationResult<NftDynamicData>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Fetches dynamic data for a token at a given index from the dynamic data service with a
        /// plain HttpClient; a failing status and an exception both give null. Its log lines are
        /// tagged GetDynamicData.
        /// </summary>
        public async Task<DynamicDataResponseDto> GetWeaponDynamicData(string tokenId, int index)
        {
            try
            {
                using var cli = new HttpClient();

                var response = await cli.GetAsync($"{dynamicDataApi}/dynamic/{tokenId}/{index}");
                var responseMessage = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<DynamicDataResponseDto>(responseMessage);
                    return result;
                }
                else
                {
                    logger.LogError("GetDynamicData error " + responseMessage);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetDynamicData {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads the same /nfts/{id} route as GetDynamicMetadata but returns the whole reply as
        /// CharacterFromNftDataDto instead of extracting the first gameData entry.
        /// </summary>
        [Obsolete]
        public async Task<OperationResult<CharacterFromNftDataDto>> GetNftInfoFromNftDataApi(string nftId)
        {
            try
            {
                using (var cli = new HttpClient())
                {
                    var response = await cli.GetAsync($"{fentaraNftDataUrl}/nfts/{nftId}");

                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"GetNftInfoFromNftDataApi {response.StatusCode} response: {responseMessage}");
                        return new OperationResult<CharacterFromNftDataDto>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<CharacterFromNftDataDto>(responseMessage);

                    return new OperationResult<CharacterFromNftDataDto>() { IsError = false, Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetNftInfoFromNftDataApi " + ex.Message);
                return new OperationResult<CharacterFromNftDataDto>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Maps a list of character DTOs in order, awaiting each one before the next, so the output
        /// order matches the input. A null element adds a null entry; a null list throws inside the
        /// calling method's try, which then returns null.
        /// </summary>
        async Task<List<NFTCharacterData>> CharactersDataToNFTCharacterData(List<CharacterDto> obsResults)
        {
            var results = new List<NFTCharacterData>();

            foreach (var result in obsResults)
            {
                var nftCharData = await CharacterDataToNFTCharacterData(result);
                results.Add(nftCharData);
            }

            return results;
        }

        /// <summary>
        /// Builds an NFTCharacterData from one game API character. Identifier, name, description,
        /// dna, genesis, image URL and attributes are copied; level and character tokens come from
        /// dynamicData when present. For borrowed or lent characters it also fetches the creator's
        /// public user name through GetPublicData.
        /// </summary>
        async Task<NFTCharacterData> CharacterDataToNFTCharacterData(CharacterDto origResult)
        {
            if (origResult == null)
                return null;

            var result = new NFTCharacterData();

            result.Id = origResult.identifier;
            result.Name = origResult.name;
            // metadata must be present: with it missing, this line throws and the calling method's
            // catch returns null.
            result.Description = origResult.metadata.description;
            result.Dna = origResult.metadata.dna;
            result.Genesis = origResult.metadata.genesis;
            result.ImageURL = origResult.url;
            if (origResult.dynamicData is not null)
            {
                // A null level defaults to 1 and null tokens to 0. When dynamicData itself is null
                // this block is skipped, so Level stays 0, not 1.
                result.Level = origResult.dynamicData.level ?? 1;
                result.CharacterToken = origResult.dynamicData.character_tokens ?? 0;
            }
            var isTalents = origResult.dynamicData?.talents?.Count > 0;

            result.Attributes = origResult.metadata.attributes;

            // Both branches use creatorId as the lender, so one lookup serves borrow and lend info
            // alike; a character with both flags set gets both objects.
            if (origResult.isBorrowed || origResult.isLended)
            {
                //Take NFTs owner instead of user
                var publicOperation = await GetPublicData(origResult.creatorId);
                // A failed lookup returns an error result with null Data, so the nick falls back
                // to empty text instead of stopping the mapping.
                var userName = publicOperation?.Data?.UserName ?? "";

                if (origResult.isBorrowed)
                    result.CurrentBorrowInfo = new NFTBorrowedInfo()
                    {
                        OfferId = origResult.offerId,
                        LenderId = origResult.creatorId,
                        LenderNick = userName,
                        BorrowerId = origResult.borrowerId,
                        StartDate = origResult.startDate,
                        DueDate = origResult.dueDate,
                        Type = origResult.offerType
                    };

                if (origResult.isLended)
                    result.CurrentLendInfo = new NFTLendedInfo()
                    {
                        OfferId = origResult.offerId,
                        BorrowerId = origResult.borrowerId,
                        LenderId = origResult.creatorId,
                        LenderNick = userName,
                        StartDate = origResult.startDate,
                        DueDate = origResult.dueDate,
                        Type = origResult.offerType
                    };
            }

            return result;
        }

        /// <summary>
        /// Validates a token for a client id on the identity service and returns the parsed
        /// LoginResult. A failing status or an exception gives a LoginResult carrying only error,
        /// so callers check error rather than null.
        /// </summary>
        public async Task<LoginResult> CheckToken(string token, string client_id)
        {
            try
            {
                // The Identity domain is read again here instead of taken from identityUrl, so a
                // reloaded configuration value takes effect for this call but not for methods that
                // use the field.
                var identityUrl = config.GetSection("Domains").GetValue<string>("Identity");
                using (var Client = new System.Net.Http.HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, $"{identityUrl}/auth/check-token?token={token}&client_id={client_id}");
                    var reqResult = await Client.SendAsync(request);
                    var content = await reqResult.Content.ReadAsStringAsync();
                    if (!reqResult.IsSuccessStatusCode)
                    {
                        logger.LogWarning($"CheckToken error, status: {reqResult.StatusCode}, response: {content}");
                        return new LoginResult { error = content };
                    }
                    return JsonConvert.DeserializeObject<LoginResult>(content);
                }
            }
            catch (Exception ex)
            {

                logger.LogError("CheckToken {0}", new object[] { ex.ToString() });
                return new LoginResult { error = ex.Message };
            }
        }

        /// <summary>
        /// Exchanges the grant described by inputParams at the connect/token endpoint and adds an
        /// absolute expiry, as RefreshToken does. Unlike RefreshToken, failure returns null rather
        /// than a result with success false, and success is not set on the result.
        /// </summary>
        public async Task<IdentityRedirect.ConnectTokenOutputParams> IdentityRedirect(IdentityRedirect.IdentityRedirectInputParams inputParams)
        {
            try
            {
                var identityUrl = config.GetSection("Domains").GetValue<string>("Identity");
                using (var Client = new System.Net.Http.HttpClient())
                {
                    // now is taken before sending so the computed expiry ends no later than the
                    // server's; expires_in 3600 with now 1000 gives 4600.
                    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                    var request = new HttpRequestMessage(HttpMethod.Post, $"{identityUrl}/connect/token");
                    // The form fields are joined in the order client_id, client_secret,
                    // grant_type, code, redirect_uri, filled from inputParams as given.
                    string @params = String.Format("client_id={0}&client_secret={1}&grant_type={2}&code={3}&redirect_uri={4}",
                        inputParams.client_id,
                        inputParams.client_secret,
                        inputParams.grant_type,
                        inputParams.code,
                        inputParams.redirect_uri);

                    request.Content = new StringContent(@params, Encoding.UTF8, "application/x-www-form-urlencoded");

                    var response = await Client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<IdentityRedirect.ConnectTokenOutputParams>(await response.Content.ReadAsStringAsync());
                        result.expiration_time_utc = result.expires_in + now;
                        return result;
                    }
                    else
                    {
                        string error = "";
                        // The body is read only when content exists, leaving the logged error as
                        // empty text otherwise; the log carries the client id and redirect URI but
                        // not the client secret.
                        if (response.Content != null)
                        {
                            error = await response.Content.ReadAsStringAsync();
                        }
                        logger.LogError(string.Format("IdentityRedirect returned status {0} Error {1}, client_id: {2}, redirect_uri: {3}", response.StatusCode, error, inputParams.client_id, inputParams.redirect_uri));
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("IdentityRedirect {0}", new object[] { ex.ToString() });
                return null;
            }
        }

        /// <summary>
        /// Posts the user id with the token names of the allowed and allowed-staked lists to the
        /// game API wallet balance route. Failures give an empty list, so a wallet with no balances
        /// and an error look alike to callers.
        /// </summary>
        [Obsolete]
        public async Task<List<ObreRel.ApiModels.TokensBalanceModel>> GetTokensBalanceByApi(string userId, IEnumerable<AllowedTokenModel> allowedTokens, IEnumerable<AllowedTokenModel> allowedStakedTokens)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    // Select(x => x.token) sends only the token names; a null allowedTokens or
                    // allowedStakedTokens throws here and ends in the catch's empty list.
                    var body = new
                    {
                        ownerId = userId,
                        tokens = allowedTokens.Select(x => x.token).ToList(),
                        stakedTokens = allowedStakedTokens.Select(x => x.token).ToList()
                    };
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await cli.PostAsync($"{baseFentaraUrl}/games/{gameName}/get-wallet-token-balance", content);
                    var content2 = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetTokensBalanceByApi {0}", new object[] { content2 });
                        return new List<ObreRel.ApiModels.TokensBalanceModel>();
                    }
                    return JsonConvert.DeserializeObject<List<ObreRel.ApiModels.TokensBalanceModel>>(content2);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetTokensBalanceByApi {0}", new object[] { ex.ToString() });
                //return result so it won't break scripts
                return new List<ObreRel.ApiModels.TokensBalanceModel>();
            }
        }

        /// <summary>
        /// Posts a batch of item operations to manage-blockchain-items and returns the game API's
        /// response list; failures give IsError with the body or the exception message.
        /// </summary>
        public async Task<OperationResult<List<ManageBlockchainItemsResponseDto>>> ManageBlockchainItems(List<ManageBlockchainItemsDto> manageItems)
        {
            try
            {
                using (var cli = cliFactory.CreateClient("manage_items client_scope"))
                {
                    var content = new StringContent(JsonConvert.SerializeObject(manageItems), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/manage-blockchain-items", content);
                    var responseMessage = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError($"ManageBlockchainItems " + responseMessage);
                        return new OperationResult<List<ManageBlockchainItemsResponseDto>>() { IsError = true, Message = responseMessage };
                    }

                    var result = JsonConvert.DeserializeObject<List<ManageBlockchainItemsResponseDto>>(responseMessage);

                    return new OperationResult<List<ManageBlockchainItemsResponseDto>>() { Data = result };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("ManageBlockchainItems {0}", ex.ToString());
                return new OperationResult<List<ManageBlockchainItemsResponseDto>>() { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// Queries transactions filtered by user ids, token ids, transaction hashes and nonces with
        /// from/size paging, building the query the same way as GetAllBalances; failures and a null
        /// reply all give an empty TransactionsResponseDto.
        /// </summary>
        public async Task<TransactionsResponseDto> GetTransactions(string userIds, string tokenIds, string txHashes, string nonces, long? from, long? size)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    queryString["userIds"] = userIds;
                    queryString["tokenIds"] = tokenIds;
                    queryString["txHashes"] = txHashes;
                    queryString["nonces"] = nonces;
                    queryString["from"] = from.ToString();
                    queryString["size"] = size.ToString();
                    var queryFilters = queryString.ToString();

                    var response = await cli.GetAsync($"{baseFentaraUrl}/get-transactions?{queryFilters}");
                    string content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetTransactions {0}", new object[] { content });
                        return new TransactionsResponseDto();
                    }

                    var getTransactionsResult = JsonConvert.DeserializeObject<TransactionsResponseDto>(content);

                    if (getTransactionsResult == null)
                    {
                        logger.LogWarning("GetTransactions no transactions were found");
                        return new TransactionsResponseDto();
                    }
                    return getTransactionsResult;
                }
            }
            catch(Exception ex)
            {
                logger.LogError("GetTransactions {0}", new object[] { ex.ToString() });
                return new TransactionsResponseDto();
            }
        }

        /// <summary>
        /// Pages through NFTs with from and size only; as in GetAllBalances a null bound is sent as
        /// an empty value, and failures give an empty list.
        /// </summary>
        public async Task<List<NftDto>> GetNFTs(long? from, long? size)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    queryString["from"] = from.ToString();
                    queryString["size"] = size.ToString();
                    var queryFilters = queryString.ToString();

                    var response = await cli.GetAsync($"{baseFentaraUrl}/get-nfts?{queryFilters}");
                    string content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetNFTs {0}", new object[] { content });
                        return new List<NftDto>();
                    }

                    var getNFTsResult = JsonConvert.DeserializeObject<List<NftDto>>(content);

                    if (getNFTsResult == null)
                    {
                        logger.LogWarning("GetNFTs no nfts were found");
                        return new List<NftDto>();
                    }
                    return getNFTsResult;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetNFTs {0}", new object[] { ex.ToString() });
                return new List<NftDto>();
            }
        }

        /// <summary>
        /// Same as GetNFTs but against get-fungibles, returning FungibleDto entries.
        /// </summary>
        public async Task<List<FungibleDto>> GetFungibles(long? from, long? size)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    queryString["from"] = from.ToString();
                    queryString["size"] = size.ToString();
                    var queryFilters = queryString.ToString();

                    var response = await cli.GetAsync($"{baseFentaraUrl}/get-fungibles?{queryFilters}");
                    string content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("GetFungibles {0}", new object[] { content });
                        return new List<FungibleDto>();
                    }

                    var getFungiblesResult = JsonConvert.DeserializeObject<List<FungibleDto>>(content);

                    if (getFungiblesResult == null)
                    {
                        logger.LogWarning("GetFungibles no NFTs were found");
                        return new List<FungibleDto>();
                    }
                    return getFungiblesResult;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetFungibles {0}", new object[] { ex.ToString() });
                return new List<FungibleDto>();
            }
        }

        /// <summary>
        /// Posts a token transfer request to send-tokens and returns the parsed result. A failing
        /// status, a null reply or an exception gives an empty SendTokenResultDto, so callers
        /// inspect its fields to learn the outcome.
        /// </summary>
        public async Task<SendTokenResultDto> SendTokens(SendTokensDto body)
        {
            try
            {
                using (var cli = cliFactory.CreateClient())
                {
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    var response = await cli.PostAsync($"{baseFentaraUrl}/send-tokens", content);
                    string content2 = await response.Content.ReadAsStringAsync();
                    // The reply is logged at warning level before the status check, so it appears
                    // in the logs for successes and failures alike.
                    logger.LogWarning(content2);
                    
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogError("SendTokens {0}", new object[] { content2 });
                        return new SendTokenResultDto();
                    }

                    var sendTokenResultDto = JsonConvert.DeserializeObject<SendTokenResultDto>(content2);

                    if (sendTokenResultDto == null)
                    {
                        logger.LogError("SendTokens no response returned");
                    }
                    // A null reply is replaced with an empty result, so this method does not
                    // return null.
                    return sendTokenResultDto ?? new SendTokenResultDto();
                }
            }
            catch (Exception ex)
            {
                logger.LogError("SendTokens {0}", new object[] { ex.ToString() });
                //return result so it won't break scripts
                return new SendTokenResultDto();
            }
        }

        /// <summary>
        /// Posts a daily report to reports/daily-crt-report and returns no result. A failing status
        /// is thrown inside the try so that a single catch logs it together with the serialized
        /// report; callers are not told of the failure.
        /// </summary>
        public async Task SaveDailyCrtReportStats(CrtReportDto crtReport)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                var content = new StringContent( JsonConvert.SerializeObject( crtReport ), Encoding.UTF8 );
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue( "application/json" );

                var response = await cli.PostAsync( $"{baseFentaraUrl}/reports/daily-crt-report", content );
                var body = await response.Content.ReadAsStringAsync();

                if( !response.IsSuccessStatusCode ) {
                    throw new Exception( body );
                }
                else {
                    logger.LogInformation( "[SaveDailyCrtReportStats] Stats sent" );
                }
            }
            catch( Exception ex ) {
                logger.LogError( $"[SaveDailyCrtReportStats] Failed\n{ex} Params - {JsonConvert.SerializeObject(crtReport)}" );
            }
        }

        /// <summary>
        /// Posts the user ids as a JSON array to the identity service and returns the list of
        /// strings it replies with; a failing status is thrown inside the try, so both it and any
        /// exception end as a logged null.
        /// </summary>
        public async Task<List<string>> GeAllWallets( IEnumerable< string > userIds )
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                var response = await cli.PostAsJsonAsync($"{identityUrl}/account/get-users-with-wallets", userIds);
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(body);
                }

                return JsonConvert.DeserializeObject<List<string>>(body);
            }
            catch (Exception ex)
            {
                logger.LogError($"[GeAllWallets] exception - {ex}");
                return null;
            }
        }

        /// <summary>
        /// Asks the identity service for the strings of users whose first wallet link falls between
        /// two dates; failure gives null. Its log lines use the [GeAllWallets] tag.
        /// </summary>
        public async Task<List<string>> GetUsersFirstLinkWallets( DateTime dateFrom, DateTime dateTo)
        {
            try
            {
                using var cli = cliFactory.CreateClient("manage_items client_scope");

                // The dates are inserted with DateTime's default ToString, which follows the
                // current culture and includes a space, so the text the server receives depends on
                // the host's culture settings.
                var response = await cli.GetAsync($"{identityUrl}/account/get-users-first-link-wallets?dateFrom={dateFrom}&dateTo={dateTo}");
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(body);
                }

                return JsonConvert.DeserializeObject<List<string>>(body);
            }
            catch (Exception ex)
            {
                logger.LogError($"[GeAllWallets] exception - {ex}");
                return null;
            }
        }

        #region Requests params
        public class GetLendingInfoModel
        {
            public int? offerId { get; set; }
            public DateTime? startDate { get; set; }
            public DateTime? dueDate { get; set; }
            public string borrowerId { get; set; }
            public string creatorId { get; set; }
            public ObreRel.ApiModels.GameEconomy.eEnumLendingType? offerType { get; set; }
        }
        #endregion

        /// <summary>
        /// Filled when the character's isBorrowed flag is set, with creatorId as LenderId and
        /// LenderNick from GetPublicData.
        /// </summary>
        public class NFTBorrowedInfo
        {
            public int OfferId { get; set; }
            public string LenderId { get; set; }
            public string LenderNick { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? DueDate { get; set; }
            public eEnumLendingType Type { get; set; }
            public string BorrowerId { get; set; }
        }

        /// <summary>
        /// Same fields as NFTBorrowedInfo, filled when isLended is set; both objects are built from
        /// the same DTO values.
        /// </summary>
        public class NFTLendedInfo
        {
            public int OfferId { get; set; }
            public string BorrowerId { get; set; }
            public string LenderId { get; set; }
            public string LenderNick { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? DueDate { get; set; }
            public eEnumLendingType Type { get; set; }
        }

        /// <summary>
        /// Trait name and value pair. With no parameterless constructor, Newtonsoft.Json builds it
        /// through the two-argument constructor by matching the JSON names trait_type and value to
        /// the parameter names.
        /// </summary>
        [Serializable]
        public class NFTAttribute
        {
            public string trait_type { get; set; }
            public string value { get; set; }

            public NFTAttribute(string trait_type, string value)
            {
                this.trait_type = trait_type;
                this.value = value;
            }
        }

        /// <summary>
        /// Named integer value used for stats and perks; the parameterless constructor lets a
        /// serializer create it and then set the properties.
        /// </summary>
        [Serializable]
        public class NFTStat
        {
            public string name { get; set; }
            public int value { get; set; }

            public NFTStat() { }

            public NFTStat(string name, int value)
            {
                this.name = name;
                this.value = value;
            }
        }

        public class NFTPerk
        {
            public string name { get; set; }
            public int value { get; set; }

            public NFTPerk() { }

            public NFTPerk(string name, int value)
            {
                this.name = name;
                this.value = value;
            }
        }

        /// <summary>
        /// Rarity tiers, with Free at -1 for characters that are not NFTs or whose rarity cannot be
        /// read; the named tiers run from 0 to 4, Bronze to Legendary, so their numbers follow that
        /// order.
        /// </summary>
        public enum EnumCharacterType
        {
            Free = -1,
            Bronze = 0,
            Silver = 1,
            Gold = 2,
            Epic = 3,
            Legendary = 4
        }

    }
}
