/*
 * A message handler that puts a bearer token on every outgoing request and, on a 401 reply, asks
 * the provider to reset the token and sends the request once more.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObreRel;

public class TokenHttpHandler : DelegatingHandler
{
  private const string AuthHeader = "Authorization";

  private const string Bearer = "Bearer";

  private readonly TokenProviders.ITokenProvider tokenProvider;

  private readonly string scopes;

  public TokenHttpHandler(HttpMessageHandler innerHandler, TokenProviders.ITokenProvider tokenProvider, string scopes) : base(innerHandler)
  {
    this.tokenProvider = tokenProvider;
    this.scopes = scopes;
  }

  protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
  {
    var accessToken = await tokenProvider.GetAccessToken(scopes);

    // Removing the header first keeps a single Authorization header when the caller has already
    // set one.
    if (request.Headers.Contains(AuthHeader))
    {
      request.Headers.Remove(AuthHeader);
    }

    request.Headers.Add(AuthHeader, $"{Bearer} {accessToken}");
    var response = await base.SendAsync(request, cancellationToken);
    if (response.IsSuccessStatusCode)
    {
      return response;
    }

    // Only Unauthorized leads to a retry; other failure codes are returned unchanged, and the
    // second response is returned whatever its status.
    if (response.StatusCode == HttpStatusCode.Unauthorized)
    {
      accessToken = await tokenProvider.ResetToken(scopes);
      request.Headers.Remove(AuthHeader);
      request.Headers.Add(AuthHeader, $"{Bearer} {accessToken}");
      response = await base.SendAsync(request, cancellationToken);
    }

    return response;
  }
}
