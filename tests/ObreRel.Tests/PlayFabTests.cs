using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using ObreRel.TokenProviders;
using Xunit;

namespace ObreRel.Tests;

[Collection("StandIn")]
public class PlayFabTests
{
  readonly StandInFixture standIn;
  FentaraClient Client => standIn.Client;

  public PlayFabTests(StandInFixture standIn) => this.standIn = standIn;

  [Fact]
  public async Task J2_EntityTokenOnlyForTheTitlesSecretKey()
  {
    Assert.Equal(2, (await Client.GetBuildSummaries()).data.BuildSummaries.Count);

    // With a wrong secret key, the token provider gets no token and a client wired with that
    // config gets no build data. Its own cache keeps this apart from the fixture's.
    var wrongKey = standIn.Config(("Playfab_SecretKey", "wrong"));
    using var cache = new MemoryCache(new MemoryCacheOptions());
    Assert.Null(await new PlayFabTokenProvider(wrongKey, NullLoggerFactory.Instance, cache).GetAccessToken("client_scope scope2"));
    Assert.Null((await StandInFixture.Wire(wrongKey, cache).Item3.GetBuildSummaries()).data);
  }

  [Fact]
  public async Task J11_FromBuildsToADownloadedLogFile()
  {
    var build = (await Client.GetBuildSummaries()).data.BuildSummaries.First(b => b.BuildName == "Arena 1.4");
    var region = build.RegionConfigurations.First().Region;

    var alias = await Client.GetBuildAlias("alias-live");
    // The live alias gives this build the whole weight of 1, and an unknown alias gives null.
    Assert.Equal(1, alias.data.BuildSelectionCriteria.Single().BuildWeightDistribution[build.BuildId]);
    Assert.Null(await Client.GetBuildAlias("alias-unknown"));

    // Archived servers come two to a page. The first page holds srv-1 and srv-2 plus a skip token;
    // the second holds srv-3 and no token.
    var first = (await Client.GetArchivedServers(build.BuildId, region, null)).data;
    var rest = (await Client.GetArchivedServers(build.BuildId, region, first.SkipToken)).data;
    Assert.Null(rest.SkipToken);
    var servers = first.MultiplayerServerSummaries.Concat(rest.MultiplayerServerSummaries).Select(s => s.ServerId);
    Assert.Equal(new[] { "srv-1", "srv-2", "srv-3" }, servers);

    var logs = await Client.GetServerLogs("srv-2");
    var dir = Directory.CreateTempSubdirectory().FullName;
    // The log is saved in the given folder under the server id with a .zip extension and holds one
    // entry with the log text.
    var file = await Client.DownloadLogsFile(logs.data.LogDownloadUrl, dir);

    Assert.Equal(Path.Combine(dir, "srv-2.zip"), file);
    using var zip = ZipFile.OpenRead(file);
    Assert.Contains("player left", new StreamReader(zip.Entries.Single().Open()).ReadToEnd());
    Assert.Null(await Client.GetServerLogs("srv-unknown"));
  }
}
