// Stand-in state: what the seeded servers hold, changed by the calls made to them.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FentaraStandIn;

public class User
{
    public string Id { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Avatar { get; set; }
    public DateTime Created { get; set; }
    public DateTime Changed { get; set; }
    public bool Deleted { get; set; }
    public string Wallet { get; set; }
    public DateTime? WalletLinked { get; set; }
}

public class Character
{
    public string Identifier { get; set; }
    public string Name { get; set; }
    public string Collection { get; set; }
    public string Url { get; set; }
    public string Owner { get; set; }
    public JsonElement Metadata { get; set; }
    public JsonObject DynamicData { get; set; }
}

public class Weapon
{
    public string Identifier { get; set; }
    public string Collection { get; set; }
    public int Nonce { get; set; }
    public string Owner { get; set; }
    public string Rarity { get; set; }
    public JsonObject DynamicData { get; set; }
}

public class Offer
{
    public int OfferId { get; set; }
    public string NftId { get; set; }
    public string CreatorId { get; set; }
    public string BorrowerId { get; set; }
    public string OfferType { get; set; }
    public string Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UnlistedAt { get; set; }
    public DateTime? WithdrawnAt { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? EndedAt { get; set; }
}

public class Balance
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public string Token_Id { get; set; }
    public int Nonce { get; set; }
    public decimal Amount { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class Transaction
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public string Token_Id { get; set; }
    public int Nonce { get; set; }
    public string Amount { get; set; }
    public string TxHash { get; set; }
    public DateTime CreatedAt { get; set; }
}

public record Token(string Identifier, string Type);

public record Ban(string user_id, DateTime ban_timestamp);

public record Client(string Id, string Secret);

public record Session(string ClientId, string UserId, string Sid, DateTime Expires);

public class State
{
    public string Game { get; set; }
    public List<Client> Clients { get; set; }
    public List<User> Users { get; set; }
    public PlayFabTitle PlayFab { get; set; }
    public List<Character> Characters { get; set; }
    public List<Weapon> Weapons { get; set; }
    public List<Offer> Offers { get; set; }
    public string GameWallet { get; set; }
    public List<Token> Tokens { get; set; }
    public List<Balance> Balances { get; set; }
    public List<Transaction> Transactions { get; set; }

    public List<Ban> Bans { get; } = new();
    public Dictionary<string, JsonElement> Reports { get; } = new();
    public HashSet<string> TransferredUuids { get; } = new();
    public bool MintLocked { get; set; }
    public bool CrtDecreaseLocked { get; set; }

    public Dictionary<string, Session> Sessions { get; } = new();
    public Dictionary<string, Session> RefreshTokens { get; } = new();
    public Dictionary<string, Session> Codes { get; } = new();

    public static State Load(string path) =>
        JsonSerializer.Deserialize<State>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));

    public Session Caller(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") ? Live(header["Bearer ".Length..].Trim()) : null;
    }

    public Session Live(string token) =>
        token != null && Sessions.TryGetValue(token, out var session) && session.Expires > DateTime.UtcNow ? session : null;

    public User UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

    public Character CharacterById(string id) => Characters.FirstOrDefault(c => c.Identifier == id);

    public decimal Held(string userId, string token, int nonce) =>
        Balances.FirstOrDefault(b => b.UserId == userId && b.Token_Id == token && b.Nonce == nonce)?.Amount ?? 0;

    public Balance Credit(string userId, string token, int nonce, decimal amount)
    {
        var balance = Balances.FirstOrDefault(b => b.UserId == userId && b.Token_Id == token && b.Nonce == nonce);
        if (balance == null)
            Balances.Add(balance = new Balance { Id = Balances.Max(b => b.Id) + 1, UserId = userId, Token_Id = token, Nonce = nonce });
        balance.Amount += amount;
        balance.UpdatedAt = DateTime.UtcNow;
        return balance;
    }

    public Offer LentOut(string nftId) => Offers.FirstOrDefault(o => o.NftId == nftId && o.Status == "borrowed");
}
