using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using ObreRel.TokenProviders;
using Xunit;

namespace ObreRel.Tests;

[Collection("StandIn")]
public class SignInTests
{
  readonly StandInFixture standIn;
  FentaraClient Client => standIn.Client;

  public SignInTests(StandInFixture standIn) => this.standIn = standIn;

  [Fact]
  public async Task J1_ServiceTokenIsCachedPerScopesAndResetOnceRefused()
  {
    const string scopes = "client_scope get_users";
    // The client from ServerFactory sends a service token for exactly these scopes.
    using var cli = standIn.ServerFactory.CreateClient(scopes);

    var response = await cli.GetAsync($"{standIn.Identity}/auth/get-user-id-by-email?email=alice@example.com");
    Assert.Equal("u-alice", await response.Content.ReadAsStringAsync());

    var token = await standIn.AccessTokens.GetAccessToken(scopes);
    // The token is cached per scope string: the same scopes give the same token, and other scopes
    // give a different one.
    Assert.Equal(token, await standIn.AccessTokens.GetAccessToken(scopes));
    Assert.NotEqual(token, await standIn.AccessTokens.GetAccessToken("client_scope"));

    // This plants a value the identity server never issued under the provider's cache key. The
    // next request still answers, and the cache no longer holds the planted value, so the token
    // was replaced.
    standIn.Cache.Set($"AccessTokenProvider_{scopes}", "refused");
    response = await cli.GetAsync($"{standIn.Identity}/auth/get-user-id-by-email?email=bob@example.com");
    Assert.Equal("u-bob", await response.Content.ReadAsStringAsync());
    Assert.NotEqual("refused", await standIn.AccessTokens.GetAccessToken(scopes));
  }

  /// <summary>
  /// Fake provider: every get returns "first", and every reset returns "second" and counts itself.
  /// </summary>
  class FixedTokens : ITokenProvider
  {
    public int Resets;
    public Task<string> GetAccessToken(string scopes) => Task.FromResult("first");
    public Task<string> ResetToken(string scopes) { Resets++; return Task.FromResult("second"); }
  }

  /// <summary>
  /// Fake server: records the bearer value of each request and answers with the next queued status.
  /// A request beyond the queue makes Dequeue throw, so an extra retry would fail the test.
  /// </summary>
  class Answers : HttpMessageHandler
  {
    public Queue<HttpStatusCode> Statuses;
    public readonly List<string> Sent = new();
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      Sent.Add(request.Headers.Authorization!.Parameter);
      return Task.FromResult(new HttpResponseMessage(Statuses.Dequeue()));
    }
  }

  /// <summary>
  /// A 401 gets one reset and one retry with the new token, ending in OK. A 500 is returned as it
  /// is, with no reset and only the first token sent.
  /// </summary>
  [Theory]
  [InlineData(HttpStatusCode.Unauthorized, HttpStatusCode.OK, 1, "first,second")]
  [InlineData(HttpStatusCode.InternalServerError, HttpStatusCode.OK, 0, "first")]
  public async Task TokenHttpHandler_RetriesOnlyOnceAndOnlyOn401(HttpStatusCode first, HttpStatusCode second, int resets, string sent)
  {
    var tokens = new FixedTokens();
    var server = new Answers { Statuses = new(new[] { first, second }) };
    using var cli = new HttpClient(new TokenHttpHandler(server, tokens, "scope"));

    var response = await cli.GetAsync("https://game.example/x");

    // With a retry the caller sees the second reply; otherwise it sees the first.
    Assert.Equal(resets == 0 ? first : second, response.StatusCode);
    Assert.Equal(resets, tokens.Resets);
    Assert.Equal(sent, string.Join(",", server.Sent));
  }

  [Fact]
  public async Task J3_ClientAccessTokenOnlyForTheRightSecret()
  {
    // Client credentials give a token only with the client's own secret.
    Assert.NotNull(await standIn.Validator.GetClientAccessTokenAsync(StandInFixture.ClientId, StandInFixture.ClientSecret, standIn.Identity));
    Assert.Null(await standIn.Validator.GetClientAccessTokenAsync(StandInFixture.ClientId, "wrong", standIn.Identity));
  }

  [Fact]
  public async Task J4_ValidateTokenInternal_AcceptsOnlyTheIssuersTokenForItsAudience()
  {
    var token = (await standIn.SignIn("alice@example.com")).id_token;

    // The id token validates for the user client it was issued to, yielding the user id and a
    // non-empty Sid. Checked against the service client's id, it is refused.
    var valid = await standIn.Validator.ValidateTokenInternal(token, StandInFixture.UserClientId, standIn.Identity);
    Assert.True(valid.IsValid, valid.Message);
    Assert.Equal("u-alice", valid.UserId);
    Assert.False(string.IsNullOrEmpty(valid.Sid));

    Assert.False((await standIn.Validator.ValidateTokenInternal(token, StandInFixture.ClientId, standIn.Identity)).IsValid);
    // Changing the last four characters alters the JWT signature. The replacement is picked so the
    // result always differs from the original token.
    var tampered = token[..^4] + (token.EndsWith("AAAA") ? "BBBB" : "AAAA");
    Assert.False((await standIn.Validator.ValidateTokenInternal(tampered, StandInFixture.UserClientId, standIn.Identity)).IsValid);
  }

  [Fact]
  public async Task J5_CodeRefreshAndCheckToken()
  {
    var signedIn = await standIn.SignIn("alice@example.com");
    // Sign-in tokens expire about an hour out, and the range allows ten seconds of slack.
    Assert.InRange(signedIn.expiration_time_utc - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 3590, 3600);
    Assert.Null(await standIn.SignIn("alice@example.com", secret: "wrong"));

    var refreshed = await Client.RefreshToken(StandInFixture.UserClientId, StandInFixture.UserClientSecret, signedIn.refresh_token);
    Assert.True(refreshed.success);
    Assert.NotEqual(signedIn.access_token, refreshed.access_token);
    // A refresh token works once; reusing it after a refresh fails.
    Assert.False((await Client.RefreshToken(StandInFixture.UserClientId, StandInFixture.UserClientSecret, signedIn.refresh_token)).success);

    var check = await Client.CheckToken(refreshed.access_token, StandInFixture.UserClientId);
    Assert.Equal("Alice", check.userInfo.userName);
    // CheckToken returns user info for the user client the token was issued to, not for the
    // service client.
    Assert.Null((await Client.CheckToken(refreshed.access_token, StandInFixture.ClientId)).userInfo);
  }

  [Fact]
  public async Task J6_AccountLookUps()
  {
    Assert.Equal("Bob", (await Client.GetPublicData("u-bob")).Data.UserName);
    Assert.Equal("u-carol", await Client.GetUserIdByEmail("carol@example.com"));
    Assert.Null(await Client.GetUserIdByEmail("nobody@example.com"));

    // Only profiles changed since the given day come back: u-bob's is included and u-carol's is
    // not.
    var changed = (await Client.GetRecentProfileChanges(new DateTime(2026, 11, 15))).Select(u => u.userId).ToList();
    Assert.Contains("u-bob", changed);
    Assert.DoesNotContain("u-carol", changed);

#pragma warning disable CS0612
    var accounts = await Client.GetNotDeletedAccounts((await standIn.SignIn("carol@example.com")).access_token);
    Assert.Contains(accounts.Data, a => a.accountId == "u-alice");
    // Deleted accounts such as u-dave are left out.
    Assert.DoesNotContain(accounts.Data, a => a.accountId == "u-dave");

    var whitelisted = await Client.GetWhitelistedAccountsInfoByApi("alice@example.com,carol@example.com", default);
#pragma warning restore CS0612
    // The ids are sorted before comparing, so the order of the reply does not matter.
    Assert.Equal(new[] { "u-alice", "u-carol" }, whitelisted.Select(u => u.userId).OrderBy(id => id));

    // Only u-alice of the two has a linked wallet, and only u-bob first linked one within the
    // given window.
    Assert.Equal(new[] { "u-alice" }, await Client.GeAllWallets(new[] { "u-alice", "u-carol" }));
    Assert.Equal(new[] { "u-bob" }, await Client.GetUsersFirstLinkWallets(new DateTime(2026, 5, 1), new DateTime(2026, 7, 1)));
  }

  [Fact]
  public async Task J7_GuestAccountSignsInAndRenames()
  {
    var guest = await Client.CreateGuestAccount("https://game.example/cb", "Wanderer", "wanderer@example.com");
    Assert.NotNull(guest.id_token);
    // A second guest with the same user name is refused with UsernameTaken.
    Assert.Equal("UsernameTaken", (await Client.CreateGuestAccount("https://game.example/cb", "Wanderer", "other@example.com")).errorCode);

    var token = (await standIn.SignIn("wanderer@example.com")).access_token;
    // Renaming to a name another user holds fails. A free name is taken and shows in the public
    // data.
    Assert.False((await Client.UpdateUsername("Alice", token)).success);
    Assert.True((await Client.UpdateUsername("Pathfinder", token)).success);

    var id = await Client.GetUserIdByEmail("wanderer@example.com");
    Assert.Equal("Pathfinder", (await Client.GetPublicData(id)).Data.UserName);
  }
}
