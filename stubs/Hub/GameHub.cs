// Stand-in for the game's hub server: the SignalR hub the TV console calls, as HubClient invokes it.
using Microsoft.AspNetCore.SignalR;
using Trivia.Contracts;

namespace HubStandIn;

internal class GameHub(RoomStore store, QuestionBank bank, HubSettings settings, ILogger<GameHub> log) : Hub
{
    /// <summary>Refuses a connection whose ?v= is not the expected protocol version (missing counts as Unversioned).</summary>
    public override Task OnConnectedAsync()
    {
        var query = Context.GetHttpContext()?.Request.Query[Protocol.QueryKey].ToString();
        var version = string.IsNullOrEmpty(query) ? Protocol.Unversioned : int.TryParse(query, out var v) ? v : -1;
        if (version != settings.ProtocolVersion)
        {
            log.LogInformation("Refused connection {Id}: protocol {Version}, expected {Expected}",
                Context.ConnectionId, query is { Length: > 0 } ? query : "(none)", settings.ProtocolVersion);
            // SignalR closes the connection with "HubException: <this message>" and no reconnect allowed.
            throw new HubException(Protocol.OutdatedRefusal);
        }
        store.Connections[Context.ConnectionId] = Context;
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        // A room keeps its host's connection id: the TV reconnects and calls RejoinHost.
        store.Connections.TryRemove(Context.ConnectionId, out _);
        return Task.CompletedTask;
    }

    public CreateRoomResult CreateRoom(int maxPlayers)
    {
        if (maxPlayers < 1) throw new HubException($"max players must be at least 1, not {maxPlayers}");
        var room = store.Create(maxPlayers);
        room.HostConnectionId = Context.ConnectionId;
        log.LogInformation("Room {Code} created (max {Max} players)", room.Code, maxPlayers);
        return new CreateRoomResult(room.Code, room.HostToken);
    }

    public bool EditionDiscontinued(string editionId) => settings.DiscontinuedEditions.Contains(editionId);

    public void SetEdition(string roomCode, string hostToken, string editionId) =>
        Host(roomCode, hostToken, r => r.Edition = editionId);

    public void SetProfanityFilter(string roomCode, string hostToken, bool filter) =>
        Host(roomCode, hostToken, r => r.FilterProfanity = filter);

    public TopicInfo[] GetTopics(string roomCode, string hostToken) =>
        Host(roomCode, hostToken, _ => bank.Topics.Select(t => new TopicInfo(t.Id, t.Name)).ToArray());

    /// <summary>The calling connection becomes the room's host again (after the TV reconnects or restarts).</summary>
    public void RejoinHost(string roomCode, string hostToken)
    {
        Host(roomCode, hostToken, r => r.HostConnectionId = Context.ConnectionId);
        log.LogInformation("Room {Code}: host back on {Id}", roomCode, Context.ConnectionId);
    }

    public void MarkQuestionsSeen(string roomCode, string hostToken, string[] ids) =>
        Host(roomCode, hostToken, r => r.Seen.UnionWith(ids));

    public TriviaQuestion[] GetQuestions(string roomCode, string hostToken, string topic, int count) =>
        Host(roomCode, hostToken, r => bank.Draw(topic, count, r.Seen));

    public TriviaQuestion GetFinalQuestion(string roomCode, string hostToken, string topic) =>
        Host(roomCode, hostToken, _ => bank.Final(topic));

    /// <summary>Every phone's screen from now on; gives the hub's time.</summary>
    public DateTimeOffset HostSetScreen(string roomCode, string hostToken, SetScreen screen) =>
        Host(roomCode, hostToken, r =>
        {
            r.Screen = (screen.Screen, screen.Data, store.NextSequence());
            return DateTimeOffset.UtcNow;
        });

    /// <summary>One phone's screen from now on.</summary>
    public void HostSetScreenFor(string roomCode, string hostToken, SetScreenFor screen) =>
        Host(roomCode, hostToken, r =>
        {
            var player = r.Players.GetValueOrDefault(screen.PlayerId)
                         ?? throw new HubException($"no player {screen.PlayerId} in room {r.Code}");
            player.Screen = (screen.Screen, screen.Data, store.NextSequence());
        });

    /// <summary>No joins from now on.</summary>
    public void LockRoom(string roomCode, string hostToken) => Host(roomCode, hostToken, r => r.Locked = true);

    /// <summary>The player is out of the room; its token no longer works.</summary>
    public void RemovePlayer(string roomCode, string hostToken, string playerId)
    {
        Host(roomCode, hostToken, r => store.Kick(r, playerId));
        log.LogInformation("Room {Code}: player {Player} removed", roomCode, playerId);
    }

    public DateTimeOffset ResetExpiry(string roomCode, string hostToken) =>
        Host(roomCode, hostToken, r => r.ExpiresAt = DateTimeOffset.UtcNow + RoomStore.Lifetime);

    public void HostSetTally(string roomCode, string hostToken, Tally tally) =>
        Host(roomCode, hostToken, r => r.Tally = tally);

    /// <summary>Sends RoomClosed to the host; the room is gone.</summary>
    public async Task CloseRoom(string roomCode, string hostToken)
    {
        var room = Host(roomCode, hostToken, r => r);
        store.Remove(room);
        log.LogInformation("Room {Code} closed", room.Code);
        if (room.HostConnectionId != null)
            await Clients.Client(room.HostConnectionId).SendAsync("RoomClosed");
    }

    /// <summary>Checks the room and its host token, then acts on the room under the store's lock.</summary>
    private T Host<T>(string roomCode, string hostToken, Func<Room, T> action) => store.With(() =>
    {
        var room = store.Find(roomCode) ?? throw new HubException($"unknown room {roomCode}");
        if (room.HostToken != hostToken) throw new HubException($"wrong host token for room {room.Code}");
        return action(room);
    });

    private void Host(string roomCode, string hostToken, Action<Room> action) =>
        Host(roomCode, hostToken, r => { action(r); return 0; });
}
