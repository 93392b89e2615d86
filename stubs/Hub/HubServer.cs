// Stand-in for the game's hub server and the phones: builds the app, with the SignalR hub at /hub and
// HTTP endpoints in place of the phones. Settings (appsettings.json, each overridable on the command line):
// Urls, Hub:ProtocolVersion (default Protocol.Version), Hub:DiscontinuedEditions (none by default).
using Microsoft.AspNetCore.SignalR;
using Trivia.Contracts;
using HubStandIn;

public static class HubServer
{
    /// <summary>Builds the whole app: settings, question bank, rooms, the hub and the endpoints. Start it with Run or StartAsync.</summary>
    public static WebApplication Build(string[] args)
    {
        // appsettings.json and questions.json sit beside this assembly, also when another project references it.
        var home = Path.GetDirectoryName(typeof(HubServer).Assembly.Location) is { Length: > 0 } dir ? dir : AppContext.BaseDirectory;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = home });

        var editions = builder.Configuration.GetSection("Hub:DiscontinuedEditions");
        var settings = new HubSettings(
            builder.Configuration.GetValue("Hub:ProtocolVersion", Protocol.Version),
            editions.GetChildren().Select(c => c.Value)
                .Concat(editions.Value?.Split(',') ?? [])
                .Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id!.Trim()).ToHashSet());
        var bank = QuestionBank.Load(Path.Combine(home, "questions.json"));

        builder.Services.AddSingleton(settings);
        builder.Services.AddSingleton(bank);
        builder.Services.AddSingleton<RoomStore>();
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.Logger.LogInformation("Hub stand-in: protocol {Version}, discontinued editions [{Editions}], {Topics} topics ({Questions} questions)",
            settings.ProtocolVersion, string.Join(", ", settings.DiscontinuedEditions), bank.Topics.Count,
            bank.Topics.Sum(t => t.Questions.Length + t.Finals.Length));
        app.MapHub<GameHub>("/hub");
        MapPhones(app, app.Services.GetRequiredService<RoomStore>(), app.Services.GetRequiredService<IHubContext<GameHub>>());
        return app;
    }

    private static void MapPhones(WebApplication app, RoomStore store, IHubContext<GameHub> hub)
    {
        // Sends a message to the room's host connection; lost if the host is away, as over a real network.
        Task ToHost(Room room, string method, object arg) =>
            room.HostConnectionId is { } id ? hub.Clients.Client(id).SendAsync(method, arg) : Task.CompletedTask;

        Room RoomOf(string? code) => store.Find(code) ?? throw new Refusal($"unknown room {code}", notFound: true);

        app.MapGet("/", () => Results.Text(
            "Stand-in for the game's hub server. Phones are stood in for by HTTP:\n" +
            "POST /phones/join?room=CODE&name=NAME\nPOST /phones/input?token=TOKEN&kind=KIND&value=VALUE\n" +
            "POST /phones/drop?token=TOKEN\nPOST /phones/rejoin?token=TOKEN\nGET  /phones/screen?token=TOKEN\n" +
            "POST /phones/press?room=CODE&name=NAME\nPOST /host/drop?room=CODE\n"));
        app.MapGet("/join", (string? room) => Results.Text(
            $"Stand-in: no phone page here. Join with: curl -X POST '/phones/join?room={room ?? "CODE"}&name=NAME'\n"));

        app.MapPost("/phones/join", (string? room, string? name) => Phone(async () =>
        {
            var r = RoomOf(room);
            var player = store.Join(r, name);
            app.Logger.LogInformation("Room {Code}: {Name} joined as {Id}", r.Code, player.Name, player.Id);
            await ToHost(r, "PlayerJoined", player.Info);
            return Results.Ok(new JoinRoomResult(player.Id, player.Token, r.ExpiresAt));
        }));

        app.MapPost("/phones/input", (string? token, string? kind, string? value) => Phone(async () =>
        {
            var (r, player) = store.ByToken(token);
            if (string.IsNullOrWhiteSpace(kind)) throw new Refusal("an input needs a kind");
            if (!player.Connected) throw new Refusal($"{player.Id} is dropped: rejoin first");
            var input = new ReceivedInput(player.Id, kind, value ?? "", DateTimeOffset.UtcNow);
            await ToHost(r, "InputReceived", input);
            return Results.Ok(input);
        }));

        app.MapPost("/phones/drop", (string? token) => Phone(async () =>
        {
            var (r, player) = store.ByToken(token);
            var wasConnected = store.With(() => { var was = player.Connected; player.Connected = false; return was; });
            if (!wasConnected) throw new Refusal($"{player.Id} is already dropped");
            await ToHost(r, "PlayerDisconnected", player.Info);
            return Results.Ok(player.Info);
        }));

        app.MapPost("/phones/rejoin", (string? token) => Phone(async () =>
        {
            var (r, player) = store.ByToken(token);
            store.With(() => player.Connected = true);
            await ToHost(r, "PlayerReconnected", player.Info);
            return Results.Ok(new RejoinResult(player.Id, player.Name, r.ExpiresAt));
        }));

        app.MapGet("/phones/screen", (string? token) => Phone(() =>
        {
            var (r, player) = store.ByToken(token);
            return Task.FromResult(store.With(() =>
            {
                // The later of the room's screen and this phone's own.
                var (screen, data, _) = player.Screen.Seq > r.Screen.Seq ? player.Screen : r.Screen;
                return Results.Ok(new { screen, data, tally = r.Tally });
            }));
        }));

        app.MapPost("/phones/press", (string? room, string? name) => Phone(async () =>
        {
            var r = RoomOf(room);
            if (string.IsNullOrWhiteSpace(name)) throw new Refusal("a press needs a sender name");
            await ToHost(r, "PressReceived", name.Trim());
            return Results.Ok(new { room = r.Code, sender = name.Trim() });
        }));

        // Cuts the host's connection as a network drop would; the TV reconnects and calls RejoinHost.
        app.MapPost("/host/drop", (string? room) => Phone(() =>
        {
            var r = RoomOf(room);
            if (r.HostConnectionId is not { } id || !store.Connections.TryGetValue(id, out var host))
                throw new Refusal($"room {r.Code}'s host is not connected", notFound: true);
            app.Logger.LogInformation("Room {Code}: cutting the host's connection {Id}", r.Code, id);
            // Aborting the HTTP request under the connection drops it as a network would, so the client
            // reconnects; HubCallerContext.Abort alone ends it with a clean close, which a client doesn't retry.
            if (host.GetHttpContext() is { } http) http.Abort();
            else host.Abort();
            return Task.FromResult(Results.Ok(new { room = r.Code, dropped = id }));
        }));

        // No text to speech here: every clip is missing, and the TV goes on silent.
        app.MapGet("/speech/{id}.mp3", (string id) => Results.NotFound());
    }

    /// <summary>Runs a phone endpoint, turning a refusal into 400 (or 404) with {error: reason}.</summary>
    private static async Task<IResult> Phone(Func<Task<IResult>> handle)
    {
        try { return await handle(); }
        catch (Refusal refusal)
        {
            return Results.Json(new { error = refusal.Message }, statusCode: refusal.NotFound ? 404 : 400);
        }
    }
}
