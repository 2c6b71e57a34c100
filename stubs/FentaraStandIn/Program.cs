// Stand-in for the servers the ObreRel library talks to: the sign-in (identity) server, the game API,
// the lending, NFT data and dynamic data APIs, and PlayFab. State lives in memory, loaded from seed.json.
namespace FentaraStandIn;

public static class StandIn
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (builder.Configuration["urls"] is null)
            builder.WebHost.UseUrls("https://127.0.0.1:5443");
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
        });

        var state = State.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var gate = new SemaphoreSlim(1);
        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try { await next(); } finally { gate.Release(); }
        });

        app.MapGroup("/identity").MapIdentity(state);
        app.MapGroup("/playfab").MapPlayFab(state);
        app.MapGame(state);
        app.MapNftApis(state);
        return app;
    }

    // Lets a route through only with a live token it issued: a user's when user is true, else a service token.
    public static RouteGroupBuilder Need(this RouteGroupBuilder group, State state, bool user) =>
        group.AddEndpointFilter(async (context, next) =>
            state.Caller(context.HttpContext) is { } caller && (caller.UserId != null) == user ? await next(context) : Results.Unauthorized());
}
