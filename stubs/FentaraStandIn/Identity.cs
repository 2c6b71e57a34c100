// Stand-in for the sign-in (identity) server: OpenID configuration, signed JWTs, users and accounts.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace FentaraStandIn;

public static class Identity
{
    const int ExpiresIn = 3600;
    static readonly RsaSecurityKey Key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };

    public static void MapIdentity(this RouteGroupBuilder identity, State state)
    {
        string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/identity";

        // Only issuer and jwks_uri are published here, whereas OpenID Connect Discovery also
        // requires authorization_endpoint, response_types_supported, subject_types_supported and
        // id_token_signing_alg_values_supported.
        identity.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
            Results.Json(new { issuer = Issuer(request), jwks_uri = Issuer(request) + "/jwks" }));

        identity.MapGet("/jwks", () =>
        {
            var rsa = Key.Rsa.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = Key.KeyId, n = Base64UrlEncoder.Encode(rsa.Modulus), e = Base64UrlEncoder.Encode(rsa.Exponent) } } });
        });

        string Jwt(HttpRequest request, Session session, string scope)
        {
            var claims = new Dictionary<string, object> { ["sid"] = session.Sid, ["scope"] = scope, ["jti"] = Guid.NewGuid().ToString("N") };
            if (session.UserId != null)
                claims["sub"] = claims["user_id"] = session.UserId;
            var jwt = new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
            {
                Issuer = Issuer(request),
                Audience = session.ClientId,
                Expires = session.Expires,
                Claims = claims,
                SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.RsaSha256),
            });
            state.Sessions[jwt] = session;
            return jwt;
        }

        Dictionary<string, object> UserTokens(HttpRequest request, string clientId, string userId, string sid)
        {
            var session = new Session(clientId, userId, sid, DateTime.UtcNow.AddSeconds(ExpiresIn));
            var refresh = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            state.RefreshTokens[refresh] = session;
            return new()
            {
                ["id_token"] = Jwt(request, session, "openid"),
                ["access_token"] = Jwt(request, session, "openid offline_access"),
                ["refresh_token"] = refresh,
                ["expires_in"] = ExpiresIn,
                ["token_type"] = "Bearer",
                ["scope"] = "openid offline_access",
            };
        }

        identity.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // Client credentials are taken only from form fields, while an OAuth 2.0 server must
            // also accept them through HTTP Basic authentication.
            var client = state.Clients.FirstOrDefault(c => c.Id == form["client_id"] && c.Secret == form["client_secret"]);
            if (client == null)
                return Results.Json(new { error = "invalid_client" }, statusCode: 400);

            string grant = form["grant_type"], scope = form["scope"];
            if (grant == "client_credentials")
            {
                var session = new Session(client.Id, null, Guid.NewGuid().ToString("N"), DateTime.UtcNow.AddSeconds(ExpiresIn));
                return Results.Json(new { access_token = Jwt(request, session, scope), expires_in = ExpiresIn, token_type = "Bearer", scope });
            }

            var issued = grant switch { "authorization_code" => state.Codes, "refresh_token" => state.RefreshTokens, _ => null };
            string key = grant == "authorization_code" ? form["code"] : form["refresh_token"];
            // The code exchange here never compares redirect_uri, which OAuth 2.0 requires when
            // the authorize request carried one.
            if (issued == null || key == null || !issued.Remove(key, out var granted) || granted.ClientId != client.Id)
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);

            return Results.Json(UserTokens(request, client.Id, granted.UserId, granted.Sid));
        });

        // Here the user is picked by email with no sign-in, response_type is not read and no state
        // is returned, unlike an OAuth 2.0 authorization endpoint.
        identity.MapGet("/connect/authorize", (string client_id, string redirect_uri, string email) =>
        {
            var user = state.Users.FirstOrDefault(u => u.Email == email && !u.Deleted);
            if (user == null || state.Clients.All(c => c.Id != client_id))
                return Results.BadRequest("unknown user or client");
            var code = Guid.NewGuid().ToString("N");
            state.Codes[code] = new Session(client_id, user.Id, Guid.NewGuid().ToString("N"), DateTime.UtcNow.AddMinutes(5));
            return Results.Redirect($"{redirect_uri}?code={code}");
        });

        identity.MapGet("/auth/check-token", (string token, string client_id) =>
            state.Live(token) is { UserId: not null } session && session.ClientId == client_id && state.UserById(session.UserId) is { } user
                ? Results.Json(new { token, userInfo = Info(user) })
                : Results.Json(new { error = "invalid token" }, statusCode: 401));

        var service = identity.MapGroup("").Need(state, user: false);

        service.MapGet("/auth/create-guest", (HttpContext context, string redirectUrl, string username, string email) =>
        {
            if (Taken(state, username))
                return Results.Json(new { errorCode = "UsernameTaken", messageParameters = new[] { username } }, statusCode: 400);
            var now = DateTime.UtcNow;
            var user = new User { Id = Guid.NewGuid().ToString(), UserName = username, Email = email, Created = now, Changed = now };
            state.Users.Add(user);
            var tokens = UserTokens(context.Request, state.Caller(context).ClientId, user.Id, Guid.NewGuid().ToString("N"));
            return Results.Json(new
            {
                id_token = tokens["id_token"],
                refresh_token = tokens["refresh_token"],
                expires_in = ExpiresIn,
                expiration_time_utc = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ExpiresIn,
            });
        });

        service.MapGet("/auth/get-user-id-by-email", (string email) =>
            state.Users.FirstOrDefault(u => u.Email == email) is { } user ? Results.Text(user.Id) : Results.NotFound());

        service.MapPost("/account/GetPublicData", (List<string> ids) =>
            state.Users.Where(u => ids.Contains(u.Id)).Select(u => new { UserId = u.Id, u.UserName, u.Avatar, u.Email }));

        service.MapGet("/account/get-recent-changes", (DateTime utcDate) =>
            state.Users.Where(u => u.Changed >= utcDate).Select(Info));

        service.MapPost("/account/get-users-with-wallets", (List<string> ids) =>
            state.Users.Where(u => ids.Contains(u.Id) && u.Wallet != null).Select(u => u.Id));

        service.MapGet("/account/get-users-first-link-wallets", (DateTime dateFrom, DateTime dateTo) =>
            state.Users.Where(u => u.WalletLinked >= dateFrom && u.WalletLinked <= dateTo).Select(u => u.Id));

        service.MapPost("/report/get-whitelisted-account-info", ([Microsoft.AspNetCore.Mvc.FromBody] string emails) =>
            state.Users.Where(u => emails.Split(',', StringSplitOptions.TrimEntries).Contains(u.Email))
                .Select(u => new { email = u.Email, userId = u.Id, userUtcCreated = u.Created }));

        var user = identity.MapGroup("").Need(state, user: true);

        user.MapGet("/account/update-username-from-game", (HttpContext context, string username) =>
        {
            if (string.IsNullOrWhiteSpace(username))
                return Results.BadRequest("Username is empty");
            if (Taken(state, username))
                return Results.BadRequest("Username is taken");
            var caller = state.UserById(state.Caller(context).UserId);
            caller.UserName = username;
            caller.Changed = DateTime.UtcNow;
            return Results.Json(new { success = true });
        });

        user.MapGet("/account/get-not-deleted-accounts", () => new
        {
            Success = true,
            Message = "Success",
            Data = state.Users.Where(u => !u.Deleted).Select(u => new { accountId = u.Id, userName = u.UserName, isDeleted = u.Deleted }),
        });
    }

    static object Info(User user) => new { userId = user.Id, userName = user.UserName, email = user.Email };

    static bool Taken(State state, string username) =>
        state.Users.Any(u => string.Equals(u.UserName, username, StringComparison.OrdinalIgnoreCase));
}
