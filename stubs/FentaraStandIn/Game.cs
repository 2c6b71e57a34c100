// Stand-in for the game API: characters, lending offers, bans, items, balances, chain data and reports.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace FentaraStandIn;

public record UserIdRequest(string userId);

public record OwnershipRequest(string ownerId, string characterId);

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

    static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object>> KnownGame(State state) =>
        async (context, next) => (string)context.HttpContext.Request.RouteValues["game"] == state.Game ? await next(context) : Results.NotFound();
}
