using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreRel.ApiModels;
using Xunit;
using static ObreRel.FentaraClient;

namespace ObreRel.Tests;

/// <summary>
/// Tests in the same named collection share its fixture, and xUnit runs them one after another
/// rather than in parallel.
/// </summary>
[Collection("StandIn")]
public class CharacterLendingTests
{
  readonly StandInFixture standIn;
  FentaraClient Client => standIn.Client;

  public CharacterLendingTests(StandInFixture standIn) => this.standIn = standIn;

  [Fact]
  public async Task J12_CharactersWithLendingInfoAndDynamicDataChanges()
  {
    // Seeded ownership: u-bob holds CHR-03 outright and has CHR-02 on loan from u-alice under
    // offer 1, so that character shows borrow info on his list and lend info on hers.
    var bobs = await Client.GetAllUserNftsWithInfoByApi("u-bob");
    var owned = bobs.Single(c => c.Id == "CHR-03");
    Assert.Equal(("Iron Fang", 3, 30, EnumCharacterType.Epic, "Dwarf", "Bold"), (owned.Name, owned.Level, owned.CharacterToken, owned.GetEnumCharacterType(), owned.GetSpecies(), owned.GetPerk1()));
    Assert.Null(owned.CurrentBorrowInfo);
    var borrowed = bobs.Single(c => c.Id == "CHR-02").CurrentBorrowInfo;
    Assert.Equal(("u-alice", "Alice", "u-bob", 1), (borrowed.LenderId, borrowed.LenderNick, borrowed.BorrowerId, borrowed.OfferId));

    var lent = (await Client.GetAllUserNftsWithInfoByApi("u-alice")).Single(c => c.Id == "CHR-02").CurrentLendInfo;
    Assert.Equal(("u-bob", "Alice"), (lent.BorrowerId, lent.LenderNick));

    var shortInfo = (await Client.GetAllUserNftsShortInfoByApi("u-bob")).Data;
    Assert.True(shortInfo.Single(c => c.Id == "CHR-02").IsBorrowed);
    Assert.True((await Client.GetAllUserNftsShortInfoByApi("u-alice")).Data.Single(c => c.Id == "CHR-02").IsLended);

    // Status codes as the client returns them: 1 for an owner, 2 for the lender of a character now
    // lent out, 3 for its borrower, and 0 for a user with no tie to it.
    Assert.Equal(new int?[] { 1, 2, 3, 0 }, new[]
    {
      await Client.CheckNftOwnershipStatusByApi("u-alice", "CHR-01"), await Client.CheckNftOwnershipStatusByApi("u-alice", "CHR-02"),
      await Client.CheckNftOwnershipStatusByApi("u-bob", "CHR-02"), await Client.CheckNftOwnershipStatusByApi("u-carol", "CHR-01"),
    });

    // Update adds to the stored values, so level 3 + 2 = 5 and character tokens 30 + 5 = 35. The
    // result carries both the old and the new values.
    var updated = await Client.UpdateNftDynamicDataStats("CHR-03", new NftDynamicData { level = 2, character_tokens = 5 });
    Assert.Equal((3, 5, 35), (updated.DynamicData.OldValue.level, updated.DynamicData.NewValue.level, updated.DynamicData.NewValue.character_tokens));
    Assert.Equal(5, (await Client.GetNftDataByApi("CHR-03")).Level);

    // Set overwrites only the fields it is given: level becomes 9, while character tokens keep the
    // 35 left by the update above.
    await Client.SetNftDynamicDataStats("CHR-03", new NftDynamicData { level = 9 });
    var after = await Client.GetNftDataByApi("CHR-03");
    Assert.Equal((9, 35), (after.Level, after.CharacterToken));
  }

  [Fact]
  public async Task J13_CharacterAndWeaponMetadata()
  {
    Assert.Equal(6, (await Client.GetDynamicMetadata("CHR-05")).Data.level);
#pragma warning disable CS0612
    var info = (await Client.GetNftInfoFromNftDataApi("CHR-05")).Data;
    // This older call reports an unknown id as an error result, whereas GetNftDataByApi gives
    // null.
    Assert.True((await Client.GetNftInfoFromNftDataApi("CHR-99")).IsError);
#pragma warning restore CS0612
    Assert.Equal(("Storm Rider", "fentara", "Legendary"), (info.name, info.gameData.Single().gameName, info.metadata.attributes.First().value));
    Assert.True((await Client.GetDynamicMetadata("CHR-99")).IsError);

    // Weapon data is keyed by identifier and nonce. Nonce 2 of the same identifier is unknown and
    // comes back as null, not as an error.
    var weapon = await Client.GetWeaponDynamicData("WPN-a1b2c3-01", 1);
    Assert.Equal((120, 0.15m, 3, 1), (weapon.XP, weapon.Wear, weapon.Level, weapon.StarLevel));
    Assert.Equal("Damage", weapon.Stats.First().Name);
    Assert.Null(await Client.GetWeaponDynamicData("WPN-a1b2c3-01", 2));
  }

  [Fact]
  public async Task J14_OffersBorrowMoveAndStats()
  {
    var listedPublic = await Client.LendingGetOffersByApi(new GetLendingOffersModel { status = "listed", type = "public", sort = "createdAt", order = "desc", page = "1", size = "5" }, default);
    Assert.Equal(new int?[] { 2 }, listedPublic.Select(o => o.offerId));
    var byCreation = await Client.LendingGetOffersByApi(new GetLendingOffersModel { sort = "createdAt", order = "asc", page = "2", size = "2" }, default);
    Assert.Equal(new int?[] { 1, 2 }, byCreation.Select(o => o.offerId));

    var stats = (await Client.GetLendingStats(new DateTime(2026, 11, 1), new DateTime(2026, 12, 1))).Data;
    Assert.Equal((2, 1, 1, 1, 0), (stats.public_lendings_created, stats.public_lendings_withdrawn, stats.public_borrow_started_count, stats.direct_lendings_created, stats.direct_borrow_started_count));

    // Offer 3, a direct offer to u-bob, is switched to breeding, seen with that status, and then
    // returned to listed before the borrow below.
    Assert.False((await Client.SetBreedingFromListed(3)).IsError);
    Assert.Equal("breeding", (await Client.LendingGetOffersByApi(new GetLendingOffersModel { borrowerId = "u-bob", type = "Direct" }, default)).Single(o => o.offerId == 3).status);
    Assert.False((await Client.SetListedFromBreeding(3)).IsError);

    // The due time is sent as Unix seconds three days ahead and echoed back as endTime. The borrow
    // uses u-bob's own access token from a sign-in, and afterwards he is CHR-05's borrower (status
    // 3).
    var due = (int)DateTimeOffset.UtcNow.AddDays(3).ToUnixTimeSeconds();
    var borrow = await Client.LendingBorrowNftByApi((await standIn.SignIn("bob@example.com")).access_token, 3, due, "CHR-05");
    Assert.Equal(("u-bob", "CHR-05", due), (borrow.borrowerId, borrow.nftId, borrow.endTime));
    Assert.Equal(3, await Client.CheckNftOwnershipStatusByApi("u-bob", "CHR-05"));
  }

  [Fact]
  public async Task ErrorPaths_UnknownCharacterOfferOrToken()
  {
    // For an unknown character, the data read gives null, while update and set return results that
    // are not OK.
    Assert.Null(await Client.GetNftDataByApi("CHR-99"));
    Assert.False((await Client.UpdateNftDynamicDataStats("CHR-99", new NftDynamicData { level = 1 })).IsOk);
    Assert.False((await Client.SetNftDynamicDataStats("CHR-99", new NftDynamicData { level = 1 })).IsOk);
    Assert.True((await Client.SetListedFromBreeding(99)).IsError);

    var token = (await standIn.SignIn("carol@example.com")).access_token;
    // Offer 1 is already borrowed by u-bob, so u-carol's borrow gets null. An access token the
    // identity server never issued gets null as well.
    Assert.Null(await Client.LendingBorrowNftByApi(token, 1, 0, "CHR-02"));
    Assert.Null(await Client.LendingBorrowNftByApi("not-a-token", 2, 0, "CHR-04"));
    // A client wired for another game name gets null even for a seeded character.
    Assert.Null(await StandInFixture.Wire(standIn.Config(("Game_gamename", "other")), standIn.Cache).Item3.GetNftDataByApi("CHR-01"));
  }
}
