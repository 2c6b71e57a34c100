// Wires the ObreRel library as a game's back end does, signs a guest in, checks its token and lists the PlayFab builds.
using System;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObreRel;
using ObreRel.TokenFactory;
using ObreRel.TokenProviders;

// Loads appsettings.json from the app folder, limits console logging to errors and shares one
// memory cache between both token providers. It then runs a chain of calls in which each call
// feeds the next: the guest's refresh token is exchanged, the new access token is checked and the
// new id token is validated. Last, the builds are listed. Nothing catches exceptions, so any
// failing call ends the run.
var config = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Error));
var cache = new MemoryCache(new MemoryCacheOptions());

var accessTokens = new AccessTokenProvider(config, loggerFactory, cache);
var playFabTokens = new PlayFabTokenProvider(config, loggerFactory, cache);
var client = new FentaraClient(config, loggerFactory,
  new HttpCliWithServerTokenFactory(accessTokens),
  new HttpCliWithPlayFabTokenFactory(playFabTokens));
var validator = new ClientCredentialsValidator(loggerFactory.CreateLogger<ClientCredentialsValidator>());

var clientId = config.GetValue<string>("IdentityServer_ClientId");
var clientSecret = config.GetValue<string>("IdentityServer_ClientSecret");
var identityUrl = config.GetSection("Domains").GetValue<string>("Identity");

var guestName = $"Guest{Random.Shared.Next(100000)}";
var guest = await client.CreateGuestAccount("https://game.example/cb", guestName, $"{guestName.ToLower()}@example.com");
Console.WriteLine($"Guest {guestName}: {JsonConvert.SerializeObject(guest)}");

var refreshed = await client.RefreshToken(clientId, clientSecret, guest.refresh_token);
Console.WriteLine($"Refreshed: {JsonConvert.SerializeObject(refreshed)}");

var check = await client.CheckToken(refreshed.access_token, clientId);
Console.WriteLine($"Check token: {JsonConvert.SerializeObject(check.userInfo)}");

var validation = await validator.ValidateTokenInternal(refreshed.id_token, clientId, identityUrl);
Console.WriteLine($"Validated: {validation.IsValid}, user {validation.UserId}, session {validation.Sid}");

var builds = await client.GetBuildSummaries();
Console.WriteLine($"PlayFab builds: {JsonConvert.SerializeObject(builds.data?.BuildSummaries)}");
