/*
 * Obtains and checks OAuth tokens with an identity server. GetClientAccessTokenAsync posts a
 * client-credentials form to the server's token endpoint and hands the response to ExtractToken,
 * which yields the access token or null. ValidateTokenInternal reads the issuer's OpenID discovery
 * document for signing keys, validates a JWT, and reports the user and session identifiers.
 * Failures are logged and turned into null or an invalid result, not thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObreRel;

public class ClientCredentialsValidator
{
  private readonly ILogger logger;

  public ClientCredentialsValidator(ILogger logger)
  {
    this.logger = logger;
  }

  /// <summary>
  /// Get from client credentials - Access Token.
  /// </summary>
  /// <param name="client_id">Client_Id</param>
  /// <param name="client_secret">Client Secret</param>
  /// <param name="identityUrl">url of identity server (without ending '/')</param>
  public async Task<string?> GetClientAccessTokenAsync(string client_id, string client_secret, string identityUrl, string? scopes = null)
  {
    try
    {
      // Null or empty scopes fall back to a fixed default scope set.
      if(string.IsNullOrEmpty(scopes))
      {
        scopes = "scope2 client_scope";
      }

      var grantType = "client_credentials";

      using var Client = new HttpClient();

      var req = new HttpRequestMessage(HttpMethod.Post, $"{identityUrl}/connect/token");
      // Values are percent-escaped so that '&' or '=' in a secret cannot split the form fields; a
      // null id or secret is sent as an empty value.
      var reqStr = $"client_id={Uri.EscapeDataString(client_id ?? "")}&client_secret={Uri.EscapeDataString(client_secret ?? "")}&grant_type={grantType}&scope={Uri.EscapeDataString(scopes)}";

      req.Content = new StringContent(reqStr, Encoding.UTF8, "application/x-www-form-urlencoded");

      // The request is cancelled after ten seconds, and the exception this raises is caught below,
      // so the method returns null.
      var reqResult = await Client.SendAsync(req, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);

      _ = await reqResult.Content.ReadAsStringAsync();

      return await ExtractToken(reqResult);
    }
    catch (Exception e)
    {
      logger.LogError($"GetClientAccessTokenAsync exception: {e}");
      return null;
    }
  }

  /// <summary>
  /// Returns null for a non-success status, an empty body, a non-empty Error field, or JSON that
  /// fails to parse.
  /// </summary>
  private async Task<string?> ExtractToken(HttpResponseMessage resp)
  {
    if (!resp.IsSuccessStatusCode)
    {
      return null;
    }

    var respStr = await resp.Content.ReadAsStringAsync();

    if (string.IsNullOrEmpty(respStr))
    {
      return null;
    }

    try
    {
      var response = JsonConvert.DeserializeObject<ApiResponseModel>(respStr);

      if (!string.IsNullOrEmpty(response!.Error))
      {
        return null;
      }

      return response.access_token;
    }
    catch (Exception)
    {
      // ignored
    }

    return null;
  }

  /// <summary>
  /// Validate GateWay token
  /// </summary>
  public async Task<ApiModels.ValidateTokenModel> ValidateTokenInternal(string token, string clientId, string issuer)
  {
    string userId = "";
    string sid = "";

    try
    {
      // The discovery URL is built by appending a path to the issuer, so the issuer is expected
      // without a trailing slash, the same form that is compared as ValidIssuer.
      var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>($"{issuer}/.well-known/openid-configuration",new OpenIdConnectConfigurationRetriever());

      var oidcConfig = await configurationManager.GetConfigurationAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);

      // The token's audience must equal clientId and its issuer must equal issuer; expired tokens
      // and tokens not signed by a discovery key are rejected.
      var validationParameters = new TokenValidationParameters
      {
        IssuerSigningKeys = oidcConfig.SigningKeys,
        ValidAudiences = new[] { clientId },
        ValidIssuer = issuer,
        ValidateLifetime = true,
        ValidateAudience = true,
        ValidateIssuer = true,
        ValidateIssuerSigningKey = true,
        ValidateTokenReplay = true
      };


      var validtor = new JwtSecurityTokenHandler();


      var ttt = validtor.ValidateToken(token, validationParameters, out var validatedSecurityToken);
      if (ttt != null)
      {
        // The first claim of type user_id or sub becomes the user id; if neither is present the
        // value stays null.
        userId = ttt.Claims.FirstOrDefault(x => x.Type == "user_id" || x.Type == "sub")?.Value;

        sid = ttt.Claims.FirstOrDefault(x => x.Type == "sid")?.Value;
      }

      ttt.ToString();

      return new ApiModels.ValidateTokenModel()
      {
        IsValid = true,
        Message = "Success",
        UserId = userId,
        Sid = sid,
      };
    }

    catch (Exception e)
    {
      // Any failure, such as a discovery timeout or a rejected signature, gives IsValid false with
      // the exception message.
      logger.LogError($"ValidateTokenInternal exception: {e}");

      return new ApiModels.ValidateTokenModel()
      {
        IsValid = false,
        Message = $"Invalid token: {e.Message}",
        UserId = userId,
        Sid = sid,
      };
    }
  }
}
