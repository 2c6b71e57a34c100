using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.ApiModels;
using ObreRel.ApiModels.GameEconomy;
using ObreRel.ApiModels.NFTMetadata;
using ObreRel.Enums;
using Xunit;

namespace ObreRel.Tests;

[Collection("StandIn")]
public class GameEconomyTests
{
  readonly StandInFixture standIn;
  FentaraClient Client => standIn.Client;

  public GameEconomyTests(StandInFixture standIn) => this.standIn = standIn;

  /// <summary>
  /// Builds a one-entry change list. A positive amount adds to the user's item and a negative one
  /// takes from it.
  /// </summary>
  static List<ManageBlockchainItemsDto> Change(string user, string item, decimal amount) =>
    new() { new ManageBlockchainItemsDto { user_id = user, item_name = item, amount = amount } };

  /// <summary>
  /// A fresh uuid per call keeps the mints from sharing one; the collection and rarity are fixed.
  /// </summary>
  static WeaponMintDto Weapon(string user) => new() { uuid = Guid.NewGuid().ToString(), user_id = user, collection = "WPN-a1b2c3", rarity = "Epic" };

  [Fact]
  public async Task J9_LocksStopTheLockedOperationUntilUnlocked()
  {
    // While the mint lock is on, a mint is refused; turning the lock off lets the same kind of
    // request through.
    Assert.True(await Client.LockWeaponMintOperations(true));
    Assert.True((await Client.MintNftWeapon(Weapon("u-carol"))).IsError);
    Assert.True(await Client.LockWeaponMintOperations(false));
    Assert.False((await Client.MintNftWeapon(Weapon("u-carol"))).IsError);

    // The crowns burn lock refuses only decreases. The +10 still goes through, giving 10; the −4
    // is refused; after unlocking, −4 leaves 10 − 4 = 6.
    Assert.True(await Client.LockCrownsBurnOperations(true));
    Assert.Equal(10, (await Client.ManageBlockchainItems(Change("u-carol", "CRT", 10))).Data.Single().balance);
    Assert.True((await Client.ManageBlockchainItems(Change("u-carol", "CRT", -4))).IsError);
    Assert.True(await Client.LockCrownsBurnOperations(false));
    Assert.Equal(6, (await Client.ManageBlockchainItems(Change("u-carol", "CRT", -4))).Data.Single().balance);
  }

  [Fact]
  public async Task J10_BanListAndUnban()
  {
    // Banning a user who is already banned adds nothing, so the second call returns an empty list.
    Assert.Equal(new[] { "u-dave" }, (await Client.BanWeb3Users(new List<string> { "u-dave" })).Data.Select(b => b.user_id));
    Assert.Empty((await Client.BanWeb3Users(new List<string> { "u-dave" })).Data);
    Assert.True(await Client.CheckIfUserIsEvicted("u-dave"));
    Assert.Contains((await Client.GetWeb3BannedUsers(1, 50)).Data, b => b.user_id == "u-dave");

    // Unbanning ends the eviction, and a second unban of the same user is an error.
    Assert.False((await Client.UnbanWeb3User("u-dave")).IsError);
    Assert.False(await Client.CheckIfUserIsEvicted("u-dave"));
    Assert.True((await Client.UnbanWeb3User("u-dave")).IsError);
  }

  [Fact]
  public async Task J15_ItemOperationsShowInTheReads()
  {
    var rewards = (await Client.SendNftRewards(new NftRewardDto
    {
      user_id = "u-bob", nft_id = "CHR-03",
      rewards = new() { new CurrencyAmountModel { currency = "CRT", amount = 5 }, new CurrencyAmountModel { currency = "GEMS", amount = 7 } },
    })).Data;
    // Rewards are typed by currency, in the order sent: CRT as Token and GEMS as
    // SecondaryCurrency.
    Assert.Equal(new[] { EnumSessionRewardType.Token, EnumSessionRewardType.SecondaryCurrency }, rewards.Select(r => r.type));
    var items = (await Client.GetUserSftsAndTokensByApi(new GetUserSftsAndTokensDto { userId = "u-bob" }, "FungibleESDT,SecondaryCurrency", default)).Data;
    // The 85 CRT includes the 5 just rewarded, and GEMS shows the 7.
    Assert.Equal((85m, 7m), (items.Single(i => i.identifier == "CRT").balance, items.Single(i => i.identifier == "GEMS").balance));

    // The same transfer object, with its uuid, is sent again below and refused.
    var transfer = new NewCharacterTransferDto { uuid = Guid.NewGuid().ToString(), user_id = "u-bob", collection = "CHR-7f3a", rarity = "Silver" };
    var character = (await Client.TransferNewNftToUser(transfer)).Data.identifier;
    Assert.Equal(FentaraClient.EnumCharacterType.Silver, (await Client.GetNftDataByApi(character)).GetEnumCharacterType());
    Assert.Equal(1, await Client.CheckNftOwnershipStatusByApi("u-bob", character));
    Assert.True((await Client.TransferNewNftToUser(transfer)).IsError);

    var minted = (await Client.MintNftWeapon(Weapon("u-bob"))).Data;
    Assert.Equal(1, (await Client.GetWeaponDynamicData(minted.identifier, minted.nonce)).Level);
    // Dismantling is all or nothing. The request naming WPN-a1b2c3-01 alongside the new weapon is
    // refused and the new weapon survives; asked for alone, the new weapon is dismantled and its
    // data read gives null.
    Assert.True((await Client.DismantleNftWeapon(new WeaponsDismantleDto { user_id = "u-bob", identifiers = new() { minted.identifier, "WPN-a1b2c3-01" } })).IsError);
    Assert.NotNull(await Client.GetWeaponDynamicData(minted.identifier, minted.nonce));
    Assert.False((await Client.DismantleNftWeapon(new WeaponsDismantleDto { user_id = "u-bob", identifiers = new() { minted.identifier } })).IsError);
    Assert.Null(await Client.GetWeaponDynamicData(minted.identifier, minted.nonce));

    Assert.Equal(3, (await Client.ManageBlockchainItems(Change("u-bob", "POTION", 3))).Data.Single().balance);
    // Taking 4 from a balance of 3 would go below zero, so the decrease is refused.
    Assert.True((await Client.ManageBlockchainItems(Change("u-bob", "POTION", -4))).IsError);
  }

  [Fact]
  public async Task J16_BalancesChainDataAndSends()
  {
    var sfts = (await Client.GetUserSftsAndTokensByApi(new GetUserSftsAndTokensDto { userId = "u-alice" }, "SemiFungibleESDT", default)).Data;
    // u-alice holds one semi-fungible item: POTION, nonce 1, three units.
    Assert.Equal(("POTION", 1L, 3m), (sfts.Single().identifier, sfts.Single().nonce, sfts.Single().balance));

    // Count is the number of all matching balances (4 here), while Balances holds only the
    // requested page of two.
    var balances = await Client.GetAllBalances("u-alice,u-bob", "CRT,POTION", null, 1, 2);
    Assert.Equal(4, balances.Count);
    Assert.Equal(new[] { "POTION", "CRT" }, balances.Balances.Select(b => b.Token_Id));
    Assert.Equal(new[] { "u-bob" }, (await Client.GetAllBalances(null, "POTION", "2", null, null)).Balances.Select(b => b.UserId));

#pragma warning disable CS0612
    var wallet = await Client.GetTokensBalanceByApi("u-alice", new[] { new AllowedTokenModel { token = "CRT" } }, new[] { new AllowedTokenModel { token = "GEMS" } });
#pragma warning restore CS0612
    // The obsolete wallet call returns the tokens from both allowed lists: CRT at 250 and GEMS at
    // 40 for u-alice.
    Assert.Equal(new[] { ("CRT", 250m), ("GEMS", 40m) }, wallet.Select(w => (w.token, w.balance)));

    // The page read from 2 shares no identifier with the one read from 0.
    var firstNfts = await Client.GetNFTs(0, 2);
    Assert.Equal(2, firstNfts.Count);
    Assert.DoesNotContain((await Client.GetNFTs(2, 2))[0].Identifier, firstNfts.Select(n => n.Identifier));
    Assert.Equal(new[] { "CRT", "GEMS" }, (await Client.GetFungibles(null, null)).Select(f => f.Identifier));

    // A send returns a hash that finds its transaction, whose amount is kept as the string "20".
    var sent = await Client.SendTokens(new SendTokensDto { Receiver = "erd1alice", Tokens = new() { new SendTokensDto.TokenDto { Type = "FungibleESDT", Token = "CRT", Amount = 20 } } });
    var transactions = await Client.GetTransactions("u-alice", "CRT", sent.hash, null, null, null);
    Assert.Equal(("20", 1), (transactions.Transactions.Single().Amount, transactions.Count));
    Assert.Equal(2, (await Client.GetTransactions("u-bob", null, null, null, 0, 1)).Count);
    // A send of 1,000,000 CRT and a send of an unknown token both come back without a hash.
    Assert.Null((await Client.SendTokens(new SendTokensDto { Receiver = "erd1alice", Tokens = new() { new SendTokensDto.TokenDto { Token = "CRT", Amount = 1_000_000 } } })).hash);
    Assert.Null((await Client.SendTokens(new SendTokensDto { Receiver = "erd1alice", Tokens = new() { new SendTokensDto.TokenDto { Token = "NOPE", Amount = 1 } } })).hash);
  }

  [Fact]
  public async Task J17_DailyReportIsKeptAndOneWithoutDateRefused()
  {
    await Client.SaveDailyCrtReportStats(new CrtReportDto { date = "2026-12-09", crowns_burnt_on_iaps = "120" });
    var reports = standIn.State.Reports;
    Assert.Equal("120", reports["2026-12-09"].GetProperty("crowns_burnt_on_iaps").GetString());

    // A report with no date is not stored, so the dictionary still holds only one entry.
    await Client.SaveDailyCrtReportStats(new CrtReportDto { crowns_burnt_on_iaps = "5" });
    Assert.Single(reports);
  }
}
