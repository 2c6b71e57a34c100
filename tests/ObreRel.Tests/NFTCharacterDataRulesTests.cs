using System.Collections.Generic;
using Xunit;
using static ObreRel.FentaraClient;

namespace ObreRel.Tests;

public class NFTCharacterDataRulesTests
{
  static NFTCharacterData Character(params (string trait, string value)[] attributes)
  {
    var data = new NFTCharacterData();
    foreach (var (trait, value) in attributes)
      data.Attributes.Add(new NFTAttribute(trait, value));
    return data;
  }

  [Fact]
  public void GetEnumCharacterType_IsFreeUnlessAnNftWithAKnownRarityClass()
  {
    Assert.Equal(EnumCharacterType.Gold, Character(("Rarity Class", "Gold")).GetEnumCharacterType());

    // The type is Free unless the data is an NFT with a known rarity class. Not being an NFT,
    // having no rarity attribute, having an unknown class such as Mythic, or having a null
    // attribute list all give Free.
    var notNft = Character(("Rarity Class", "Gold"));
    notNft.IsNft = false;
    Assert.Equal(EnumCharacterType.Free, notNft.GetEnumCharacterType());
    Assert.Equal(EnumCharacterType.Free, Character(("Species", "Elf")).GetEnumCharacterType());
    Assert.Equal(EnumCharacterType.Free, Character(("Rarity Class", "Mythic")).GetEnumCharacterType());
    Assert.Equal(EnumCharacterType.Free, new NFTCharacterData { Attributes = null }.GetEnumCharacterType());
  }

  [Fact]
  public void GetTalentLearnCount_ReadsTheCategoryCounter()
  {
    var data = new NFTCharacterData { TalentLearnCount = 1, TalentLearnCount2 = 2, TalentLearnCount3 = 3 };

    // Categories 1 to 3 read their own counter; category 4 has none and gives 0.
    Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { data.GetTalentLearnCount(1), data.GetTalentLearnCount(2), data.GetTalentLearnCount(3), data.GetTalentLearnCount(4) });
  }

  [Fact]
  public void Perks_ComeFromPerkListElseFromAttributes()
  {
    var data = Character(("Perk 1", "Swift"), ("Perk 2", "Tough"), ("Species", "Orc"));

    Assert.Equal(("Swift", "Tough"), (data.GetPerk1(), data.GetPerk2()));
    Assert.Equal("Orc", data.GetSpecies());

    // Once PerkList is set, its first two entries win over the Perk attributes.
    data.PerkList = new List<NFTStat> { new("Rage", 1), new("Guard", 2) };
    Assert.Equal(("Rage", "Guard"), (data.GetPerk1(), data.GetPerk2()));
  }
}
