// Stand-in for the game API: characters, lending offers, bans, items, balances, chain data and reports.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FentaraStandIn;

public record UserIdRequest(string userId);

public record OwnershipRequest(string ownerId, string characterId);

public record LockRequest(bool isLock);

public record BanRequest(List<string> users);

public record Reward(string currency, decimal amount);

public record RewardRequest(string user_id, List<Reward> rewards);

public record NewItemRequest(string uuid, string user_id, string collection, string rarity);

public record BurnRequest(string user_id, List<string> identifiers);

public record ItemChange(string item_name, decimal amount, string user_id);

public record TokenSend(string token, int? amount, long? nonce);

public record SendRequest(List<TokenSend> tokens, string receiver);

public record WalletBalanceRequest(string ownerId, List<string> tokens, List<string> stakedTokens);

public record OffersRequest(string sort, string size, string status, string page, string order, string borrowerId, string type);

public static class Game
{
    public static void MapGame(this WebApplication app, State state)
    {
        var service = app.MapGroup("/game").Need(state, user: false);
        var v2 = service.MapGroup("/v2/{game}").AddEndpointFilter(KnownGame(state));

        // How the game API shows a character: from its owner's side, or from the side of the user who borrows it.
        object CharacterDto(Character c, bool borrowed = false)
        {
            var offer = state.LentOut(c.Identifier);
            return new
            {
                offerId = offer?.OfferId ?? 0,
                identifier = c.Identifier,
                name = c.Name,
                collection = c.Collection,
                url = c.Url,
                metadata = c.Metadata,
                dynamicData = c.DynamicData,
                isBorrowed = borrowed,
                creatorId = offer?.CreatorId,
                isLended = offer != null && !borrowed,
                borrowerId = offer?.BorrowerId,
                startDate = offer?.StartDate,
                dueDate = offer?.DueDate,
                offerType = offer?.OfferType,
            };
        }

        IEnumerable<(Character c, bool borrowed)> Holds(string userId) =>
            state.Characters.Where(c => c.Owner == userId).Select(c => (c, false))
                .Concat(state.Offers.Where(o => o.Status == "borrowed" && o.BorrowerId == userId).Select(o => (state.CharacterById(o.NftId), true)));

        v2.MapPost("/account/balance/characters", (UserIdRequest body) => Holds(body.userId).Select(h => CharacterDto(h.c, h.borrowed)));

        v2.MapPost("/account/balance/characters/ids", (UserIdRequest body) =>
            Holds(body.userId).Select(h => new { Id = h.c.Identifier, h.c.Name, h.c.Url, IsLended = !h.borrowed && state.LentOut(h.c.Identifier) != null, IsBorrowed = h.borrowed }));

        v2.MapPost("/account/balance/character/check", (OwnershipRequest body) =>
        {
            var character = state.CharacterById(body.characterId);
            var offer = state.LentOut(body.characterId);
            return character?.Owner == body.ownerId ? (offer != null ? 2 : 1) : offer?.BorrowerId == body.ownerId ? 3 : 0;
        });

        v2.MapGet("/characters/{nftId}", (string nftId) =>
            state.CharacterById(nftId) is { } c ? Results.Json(CharacterDto(c)) : Results.NotFound());

        IResult ChangeDynamicData(string nftId, JsonObject changes, bool add)
        {
            var character = state.CharacterById(nftId);
            if (character == null)
                return Results.NotFound();
            var old = character.DynamicData.DeepClone();
            foreach (var (name, value) in changes)
            {
                if (value == null)
                    continue;
                var current = character.DynamicData[name];
                character.DynamicData[name] = add && value.GetValueKind() == JsonValueKind.Number && current != null
                    ? JsonValue.Create(current.GetValue<decimal>() + value.GetValue<decimal>())
                    : value.DeepClone();
            }
            return Results.Json(new { OldValue = old, NewValue = character.DynamicData });
        }

        v2.MapPost("/characters/update/{nftId}", (string nftId, JsonObject body) => ChangeDynamicData(nftId, body, add: true));
        v2.MapPost("/characters/set/{nftId}", (string nftId, JsonObject body) => ChangeDynamicData(nftId, body, add: false));

        v2.MapPost("/lending/offers", (OffersRequest body) =>
        {
            var offers = state.Offers.Where(o =>
                (body.status == null || o.Status == body.status) &&
                (body.borrowerId == null || o.BorrowerId == body.borrowerId) &&
                (body.type == null || string.Equals(o.OfferType, body.type, StringComparison.OrdinalIgnoreCase)));
            var key = typeof(Offer).GetProperty(body.sort ?? nameof(Offer.OfferId), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (key != null)
                offers = body.order == "desc" ? offers.OrderByDescending(key.GetValue) : offers.OrderBy(key.GetValue);
            int page = int.TryParse(body.page, out var p) ? p : 1, size = int.TryParse(body.size, out var s) ? s : 10;
            return offers.Skip((page - 1) * size).Take(size);
        });

        service.MapPost("/settings/lock-crt-decrease", (LockRequest body) => state.CrtDecreaseLocked = body.isLock);
        service.MapPost("/settings/lock-nft-mint", (LockRequest body) => state.MintLocked = body.isLock);

        v2.MapGet("/account/affected/{userId}", (string userId) => new { is_affected = state.Bans.Any(b => b.user_id == userId) });
        v2.MapGet("/account/affected", (int page, int size) => state.Bans.Skip((page - 1) * size).Take(size));
        v2.MapPost("/account/drop", (BanRequest body) =>
        {
            var bans = body.users.Distinct().Where(u => state.Bans.All(b => b.user_id != u)).Select(u => new Ban(u, DateTime.UtcNow)).ToList();
            state.Bans.AddRange(bans);
            return bans;
        });
        v2.MapPost("/account/reset-status", (UserIdRequest body) => state.Bans.RemoveAll(b => b.user_id == body.userId) > 0 ? Results.Ok() : Results.NotFound());

        v2.MapPost("/account/balance", (string type, UserIdRequest body) =>
            state.Balances.Where(b => b.UserId == body.userId && In(type, TypeOf(state, b.Token_Id)))
                .Select(b => new { identifier = b.Token_Id, type = TypeOf(state, b.Token_Id), nonce = b.Nonce, balance = b.Amount }));

        var games = service.MapGroup("/games/{game}").AddEndpointFilter(KnownGame(state));

        games.MapPost("/nft-rewards-v2", (RewardRequest body) => body.rewards.Select(r => new
        {
            user_id = body.user_id,
            amount = state.Credit(body.user_id, r.currency, 0, r.amount).Amount,
            type = TypeOf(state, r.currency) == "SecondaryCurrency" ? "SecondaryCurrency" : "Token",
            currency = r.currency,
        }).ToList());

        service.MapPost("/nft/transfer", (NewItemRequest body) =>
        {
            if (!state.TransferredUuids.Add(body.uuid))
                return Results.Conflict($"Transfer {body.uuid} was already made");
            var identifier = $"CHR-{state.Characters.Count + 1:00}";
            var attributes = new[] { new { trait_type = "Rarity Class", value = body.rarity } };
            state.Characters.Add(new Character
            {
                Identifier = identifier,
                Name = $"Character {identifier}",
                Collection = body.collection,
                Owner = body.user_id,
                Metadata = JsonSerializer.SerializeToElement(new { id = identifier, name = $"Character {identifier}", attributes }),
                DynamicData = JsonNode.Parse("""{ "level": 1 }""").AsObject(),
            });
            return Results.Json(new { uuid = body.uuid, identifier });
        });

        games.MapPost("/nfts/generate", (NewItemRequest body) =>
        {
            if (state.MintLocked)
                return Results.StatusCode(StatusCodes.Status423Locked);
            var nonce = state.Weapons.Where(w => w.Collection == body.collection).Select(w => w.Nonce).DefaultIfEmpty().Max() + 1;
            var weapon = new Weapon
            {
                Identifier = $"{body.collection}-{nonce:x2}",
                Collection = body.collection,
                Nonce = nonce,
                Owner = body.user_id,
                Rarity = body.rarity,
                DynamicData = JsonNode.Parse("""{ "XP": 0, "Wear": 0, "Level": 1, "StarLevel": 0, "Stats": [] }""").AsObject(),
            };
            state.Weapons.Add(weapon);
            return Results.Json(new { identifier = weapon.Identifier, nonce });
        });

        games.MapPost("/nfts/burn", (BurnRequest body) =>
        {
            var weapons = body.identifiers.Select(id => state.Weapons.FirstOrDefault(w => w.Identifier == id && w.Owner == body.user_id)).ToList();
            if (weapons.Contains(null))
                return Results.NotFound("Not all weapons belong to the user");
            state.Weapons.RemoveAll(weapons.Contains);
            return Results.Ok();
        });

        service.MapPost("/manage-blockchain-items", (List<ItemChange> changes) =>
        {
            if (state.CrtDecreaseLocked && changes.Any(c => c.item_name == "CRT" && c.amount < 0))
                return Results.StatusCode(StatusCodes.Status423Locked);
            if (changes.GroupBy(c => (c.user_id, c.item_name)).Any(g => state.Held(g.Key.user_id, g.Key.item_name, 0) + g.Sum(c => c.amount) < 0))
                return Results.BadRequest("Balance would go below zero");
            return Results.Json(changes.Select(c => new { c.user_id, c.item_name, balance = state.Credit(c.user_id, c.item_name, 0, c.amount).Amount }).ToList());
        });

        service.MapGet("/get-all-balances", (string users, string collections, string nonces, string from, string size) =>
        {
            var balances = state.Balances.Where(b => In(users, b.UserId) && In(collections, b.Token_Id) && In(nonces, b.Nonce.ToString())).ToList();
            return new { Balances = Page(balances, from, size), Count = balances.Count };
        });

        service.MapGet("/get-transactions", (string userIds, string tokenIds, string txHashes, string nonces, string from, string size) =>
        {
            var transactions = state.Transactions.Where(t => In(userIds, t.UserId) && In(tokenIds, t.Token_Id) && In(txHashes, t.TxHash) && In(nonces, t.Nonce.ToString())).ToList();
            return new { Transactions = Page(transactions, from, size), Count = transactions.Count };
        });

        service.MapGet("/get-nfts", (string from, string size) => Page(
            state.Characters.Select(c => new
            {
                Identifier = c.Identifier,
                Collection = c.Collection,
                Nonce = 0,
                Name = c.Name,
                Media = new[] { new { OriginalUrl = c.Url } },
                Rarity = c.Metadata.GetProperty("attributes").EnumerateArray().Where(a => a.GetProperty("trait_type").GetString() == "Rarity Class").Select(a => a.GetProperty("value").GetString()).FirstOrDefault(),
                Level = (int)((decimal?)c.DynamicData["level"] ?? 1),
            }).Concat(state.Weapons.Select(w => new
            {
                Identifier = w.Identifier,
                Collection = w.Collection,
                Nonce = w.Nonce,
                Name = $"Weapon {w.Identifier}",
                Media = new[] { new { OriginalUrl = (string)null } },
                Rarity = w.Rarity,
                Level = (int)((decimal?)w.DynamicData["Level"] ?? 1),
            })), from, size));

        service.MapGet("/get-fungibles", (string from, string size) => Page(
            state.Tokens.Where(t => t.Type != "SemiFungibleESDT")
                .Select(t => new { t.Identifier, Balance = state.Balances.Where(b => b.Token_Id == t.Identifier).Sum(b => b.Amount).ToString(), t.Type }), from, size));

        service.MapPost("/send-tokens", (SendRequest body) =>
        {
            var receiver = state.Users.FirstOrDefault(u => u.Wallet == body.receiver)?.Id ?? body.receiver;
            if (body.tokens.Any(t => state.Tokens.All(k => k.Identifier != t.token) || state.Held(state.GameWallet, t.token, (int)(t.nonce ?? 0)) < (t.amount ?? 0)))
                return Results.BadRequest("Unknown token or balance too low");
            var hash = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            foreach (var t in body.tokens)
            {
                var nonce = (int)(t.nonce ?? 0);
                state.Credit(state.GameWallet, t.token, nonce, -(t.amount ?? 0));
                state.Credit(receiver, t.token, nonce, t.amount ?? 0);
                state.Transactions.Add(new Transaction
                {
                    Id = state.Transactions.Max(x => x.Id) + 1,
                    UserId = receiver,
                    Token_Id = t.token,
                    Nonce = nonce,
                    Amount = (t.amount ?? 0).ToString(),
                    TxHash = hash,
                    CreatedAt = DateTime.UtcNow,
                });
            }
            return Results.Json(new { hash });
        });

        games.MapPost("/get-wallet-token-balance", (WalletBalanceRequest body) =>
            body.tokens.Concat(body.stakedTokens).Select(token => new
            {
                token,
                balance = state.Balances.Where(b => b.UserId == body.ownerId && b.Token_Id == token).Sum(b => b.Amount),
            }));

        service.MapPost("/reports/daily-crt-report", (JsonElement report) =>
        {
            if (!report.TryGetProperty("date", out var date) || string.IsNullOrEmpty(date.GetString()))
                return Results.BadRequest("The report has no date");
            state.Reports[date.GetString()] = report;
            return Results.Ok();
        });

        var borrower = app.MapGroup("/game/v2/{game}").Need(state, user: true).AddEndpointFilter(KnownGame(state));

        borrower.MapGet("/lending/borrow/{offerId}", (HttpContext context, int offerId, int endTime) =>
        {
            var offer = state.Offers.FirstOrDefault(o => o.OfferId == offerId);
            if (offer == null)
                return Results.NotFound();
            if (offer.Status != "listed")
                return Results.Conflict($"Offer {offerId} is {offer.Status}");
            offer.Status = "borrowed";
            offer.BorrowerId = state.Caller(context).UserId;
            offer.StartDate = DateTime.UtcNow;
            offer.DueDate = DateTimeOffset.FromUnixTimeSeconds(endTime).UtcDateTime;
            return Results.Json(new { offerId, borrowerId = offer.BorrowerId, nftId = offer.NftId, endTime, createdAt = offer.StartDate });
        });
    }

    // A comma-separated filter: empty lets every value through.
    static bool In(string list, string value) => string.IsNullOrEmpty(list) || list.Split(',', StringSplitOptions.TrimEntries).Contains(value);

    static List<T> Page<T>(IEnumerable<T> items, string from, string size) =>
        items.Skip(int.TryParse(from, out var f) ? f : 0).Take(int.TryParse(size, out var s) ? s : int.MaxValue).ToList();

    static string TypeOf(State state, string token) => state.Tokens.FirstOrDefault(t => t.Identifier == token)?.Type;

    static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object>> KnownGame(State state) =>
        async (context, next) => (string)context.HttpContext.Request.RouteValues["game"] == state.Game ? await next(context) : Results.NotFound();
}
