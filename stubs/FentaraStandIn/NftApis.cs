// Stand-in for the lending API, the NFT data API and the dynamic data API.
using System.Globalization;

namespace FentaraStandIn;

public static class NftApis
{
    public static void MapNftApis(this WebApplication app, State state)
    {
        var lending = app.MapGroup("/lending");
        var moves = lending.MapGroup("/nfts").Need(state, user: false);

        IResult Move(int offerId, string status)
        {
            var offer = state.Offers.FirstOrDefault(o => o.OfferId == offerId);
            if (offer == null)
                return Results.NotFound();
            offer.Status = status;
            return Results.Ok();
        }

        moves.MapGet("/move-to-listed/{offerId}", (int offerId) => Move(offerId, "listed"));
        moves.MapGet("/move-to-breeding/{offerId}", (int offerId) => Move(offerId, "breeding"));

        lending.MapGet("/utils/lending-stats", (string start_date, string end_date) =>
        {
            DateTime Parse(string date) => DateTime.ParseExact(date, "yyyy-MM-ddZHH:mm:ss", CultureInfo.InvariantCulture);
            var (start, end) = (Parse(start_date), Parse(end_date));
            int Count(string type, Func<Offer, DateTime?> when) =>
                state.Offers.Count(o => o.OfferType == type && when(o) >= start && when(o) <= end);
            return new
            {
                public_lendings_created = Count("Public", o => o.CreatedAt),
                public_lendings_unlisted = Count("Public", o => o.UnlistedAt),
                public_lendings_withdrawn = Count("Public", o => o.WithdrawnAt),
                direct_lendings_created = Count("Direct", o => o.CreatedAt),
                direct_lendings_unlisted = Count("Direct", o => o.UnlistedAt),
                direct_lendings_withdrawn = Count("Direct", o => o.WithdrawnAt),
                public_borrow_started_count = Count("Public", o => o.StartDate),
                public_borrow_ended_count = Count("Public", o => o.EndedAt),
                direct_borrow_started_count = Count("Direct", o => o.StartDate),
                direct_borrow_ended_count = Count("Direct", o => o.EndedAt),
            };
        });

        app.MapGet("/nftdata/nfts/{nftId}", (string nftId) =>
            state.CharacterById(nftId) is { } c
                ? Results.Json(new { identifier = c.Identifier, name = c.Name, url = c.Url, metadata = c.Metadata, gameData = new[] { new { gameName = state.Game, dynamicData = c.DynamicData } } })
                : Results.NotFound());

        app.MapGet("/dynamic/dynamic/{tokenId}/{index}", (string tokenId, int index) =>
            state.Weapons.FirstOrDefault(w => w.Identifier == tokenId && w.Nonce == index) is { } weapon ? Results.Json(weapon.DynamicData) : Results.NotFound());
    }
}
