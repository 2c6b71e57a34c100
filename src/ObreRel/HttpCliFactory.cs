/*
 * Builds HttpClients whose requests pass through TokenHttpHandler, so each request carries a
 * bearer token from the shared provider.
 */
using System.Net.Http;
using ObreRel.TokenProviders;

namespace ObreRel
{
  public class HttpCliWithServerTokenFactory
  {
    private readonly AccessTokenProvider tokenProvider;
    private const string DEFAULT_SCOPES = "client_scope scope2";

    public HttpCliWithServerTokenFactory(AccessTokenProvider tokenProvider)
    {
      this.tokenProvider = tokenProvider;
    }

    public HttpClient CreateClient()
    {
      // Each call makes a new handler chain; this overload uses the default scope set.
      return new HttpClient(new TokenHttpHandler(new HttpClientHandler(), tokenProvider, DEFAULT_SCOPES));
    }

    public HttpClient CreateClient(string scopes)
    {
      return new HttpClient(new TokenHttpHandler(new HttpClientHandler(), tokenProvider, scopes));
    }
  }
}
