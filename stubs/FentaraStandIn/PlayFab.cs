// Stand-in for PlayFab: the title's entity token and the multiplayer server builds, aliases, archived servers and logs.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace FentaraStandIn;

public class PlayFabTitle
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string SecretKey { get; set; }
    public List<JsonElement> Builds { get; set; }
    public List<JsonElement> Aliases { get; set; }
    public List<ArchivedServer> Servers { get; set; }
}

public record ArchivedServer(string ServerId, string BuildId, string Region, string Log);

public record EntityTokenRequest(string id, string type);

public record ArchivedServersRequest(string BuildId, string Region, string SkipToken);

public static class PlayFab
{
    /// <summary>
    /// Pages hold a fixed two servers and any page size in the request is ignored, whereas PlayFab
    /// takes the page size from the request.
    /// </summary>
    const int PageSize = 2;

    public static void MapPlayFab(this RouteGroupBuilder playfab, State state)
    {
        var title = state.PlayFab;
        var entityTokens = new HashSet<string>();

        playfab.MapPost("/Authentication/GetEntityToken", (HttpRequest request, EntityTokenRequest body) =>
        {
            if (request.Headers["X-SecretKey"] != title.SecretKey || body?.id != title.Id || body.type != title.Type)
                return Results.Unauthorized();
            var token = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            // Issued tokens stay valid for the life of the process and the expiry sent back is
            // never checked, unlike PlayFab, which refuses an expired entity token.
            entityTokens.Add(token);
            return Results.Json(new { data = new { EntityToken = token, TokenExpiration = DateTime.UtcNow.AddDays(1) } });
        });

        var entity = playfab.MapGroup("").AddEndpointFilter(async (context, next) =>
            entityTokens.Contains(context.HttpContext.Request.Headers["X-EntityToken"].ToString()) ? await next(context) : Results.Unauthorized());

        entity.MapPost("/MultiplayerServer/ListBuildSummariesV2", () => new { data = new { BuildSummaries = title.Builds } });

        entity.MapPost("/MultiplayerServer/GetBuildAlias", (JsonElement body) =>
            title.Aliases.FirstOrDefault(a => a.GetProperty("AliasId").GetString() == body.GetProperty("AliasId").GetString()) is { ValueKind: JsonValueKind.Object } alias
                ? Results.Json(new { data = alias })
                : Results.NotFound());

        entity.MapPost("/MultiplayerServer/ListArchivedMultiplayerServers", (ArchivedServersRequest body) =>
        {
            var servers = title.Servers.Where(s => s.BuildId == body.BuildId && s.Region == body.Region).ToList();
            var skip = int.TryParse(body.SkipToken, out var n) ? n : 0;
            var next = skip + PageSize < servers.Count ? (skip + PageSize).ToString() : null;
            return new { data = new { MultiplayerServerSummaries = servers.Skip(skip).Take(PageSize).Select(s => new { s.ServerId }), SkipToken = next } };
        });

        entity.MapPost("/MultiplayerServer/GetMultiplayerServerLogs", (HttpRequest request, JsonElement body) =>
            title.Servers.FirstOrDefault(s => s.ServerId == body.GetProperty("serverId").GetString()) is { } server
                ? Results.Json(new { data = new { LogDownloadUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/playfab/logs/{server.ServerId}.zip" } })
                : Results.NotFound());

        entity.MapGet("/logs/{serverId}.zip", (string serverId) =>
        {
            var server = title.Servers.FirstOrDefault(s => s.ServerId == serverId);
            if (server == null)
                return Results.NotFound();
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            using (var writer = new StreamWriter(archive.CreateEntry($"{serverId}.log").Open()))
                writer.Write(server.Log);
            return Results.File(zip.ToArray(), "application/zip");
        });
    }
}
