using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FentaraStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using ObreRel.TokenFactory;
using ObreRel.TokenProviders;
using Xunit;

namespace ObreRel.Tests;

// Starts the stand-in on a free loopback port and wires the library as a caller does.
public class StandInFixture : IAsyncLifetime
{
  /// <summary>
  /// The backend pair goes into the configuration as the server credentials; the user pair is the
  /// default for Code and SignIn.
  /// </summary>
  public const string ClientId = "game-backend", ClientSecret = "backend-secret", UserClientId = "game-client", UserClientSecret = "client-secret";

  WebApplication app;
  public string Base { get; private set; }
  /// <summary>
  /// Resolved from the running app's services; the "as" cast yields null if the registration is not
  /// a State.
  /// </summary>
  public State State => app.Services.GetService(typeof(State)) as State;
  public string Identity => Base + "/identity";
  /// <summary>
  /// The default wiring shares this cache, so cached tokens carry over between tests; passing a new
  /// cache to Wire isolates them.
  /// </summary>
  public MemoryCache Cache { get; } = new(new MemoryCacheOptions());
  public AccessTokenProvider AccessTokens { get; private set; }
  public HttpCliWithServerTokenFactory ServerFactory { get; private set; }
  public FentaraClient Client { get; private set; }
  public ClientCredentialsValidator Validator { get; } = new(NullLogger.Instance);

  public async Task InitializeAsync()
  {
    // Port 0 lets the OS pick a free port; the real address is read back from app.Urls after
    // StartAsync.
    app = StandIn.Build(new[] { "--urls", "https://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
    await app.StartAsync();
    Base = app.Urls.First();
    (AccessTokens, ServerFactory, Client) = Wire(Config(), Cache);
  }

  public Task DisposeAsync() => app.StopAsync();

  /// <summary>
  /// Overrides are applied after the defaults, so a repeated key replaces its default; for example
  /// ("Domains:Identity", "x") swaps only the identity URL.
  /// </summary>
  public IConfiguration Config(params (string key, string value)[] overrides)
  {
    var settings = new Dictionary<string, string>
    {
      ["Game_gamename"] = "fentara",
      ["IdentityServer_ClientId"] = ClientId,
      ["IdentityServer_ClientSecret"] = ClientSecret,
      ["IdentityServer_ClientCridGrantType"] = "client_credentials",
      ["Playfab_Id"] = "F3NT4",
      ["Playfab_Type"] = "title",
      ["Playfab_SecretKey"] = "playfab-secret",
      ["Domains:Identity"] = Identity,
      ["Domains:GameApiDomain"] = Base + "/game",
      ["Domains:LendingApi"] = Base + "/lending",
      ["Domains:NftDataApi"] = Base + "/nftdata",
      ["Domains:DynamicDataApi"] = Base + "/dynamic",
      ["Domains:Playfab_Url"] = Base + "/playfab",
    };
    foreach (var (key, value) in overrides)
      settings[key] = value;
    return new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
  }

  public static (AccessTokenProvider, HttpCliWithServerTokenFactory, FentaraClient) Wire(IConfiguration config, IMemoryCache cache)
  {
    var loggers = NullLoggerFactory.Instance;
    var accessTokens = new AccessTokenProvider(config, loggers, cache);
    var serverFactory = new HttpCliWithServerTokenFactory(accessTokens);
    var playfabFactory = new HttpCliWithPlayFabTokenFactory(new PlayFabTokenProvider(config, loggers, cache));
    return (accessTokens, serverFactory, new FentaraClient(config, loggers, serverFactory, playfabFactory));
  }

  // Signs a user in as the login page would: /connect/authorize answers with a redirect that carries the code.
  public async Task<string> Code(string email, string clientId = UserClientId)
  {
    // Redirects are turned off so the Location header of the redirect can be read instead of
    // followed.
    using var cli = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    var response = await cli.GetAsync($"{Identity}/connect/authorize?client_id={clientId}&redirect_uri=https://game.example/cb&email={Uri.EscapeDataString(email)}");
    return System.Web.HttpUtility.ParseQueryString(response.Headers.Location!.Query)["code"];
  }

  /// <summary>
  /// The code is requested with the same client id that redeems it, so both steps use one client.
  /// </summary>
  public async Task<IdentityRedirect.ConnectTokenOutputParams> SignIn(string email, string clientId = UserClientId, string secret = UserClientSecret) =>
    await Client.IdentityRedirect(new IdentityRedirect.IdentityRedirectInputParams
    {
      client_id = clientId,
      client_secret = secret,
      grant_type = "authorization_code",
      code = await Code(email, clientId),
      redirect_uri = "https://game.example/cb",
    });
}

/// <summary>
/// Test classes join this shared fixture by using the same "StandIn" collection name.
/// </summary>
[CollectionDefinition("StandIn")]
public class StandInCollection : ICollectionFixture<StandInFixture> { }
