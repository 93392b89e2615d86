using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Trivia.Contracts;
using Trivia.Game;
using UnityEngine;

/// <summary>
/// The console's connection to the Quiz Kaboom hub: creates or resumes a room, gets its
/// topics and questions, points the phones at their screens, and hands the hub's messages
/// to the main thread.
/// </summary>
public class HubClient : MonoBehaviour
{
    /// <summary>
    /// A button press came in, from the named sender. Runs on the main thread, once per press.
    /// </summary>
    public event Action<string> PressReceived;

    /// <summary>
    /// A room was created — its code is the string. Runs on the main thread, once per room.
    /// </summary>
    public event Action<string> RoomCreated;

    /// <summary>
    /// An earlier room was reopened — its code is the string. Runs on the main thread,
    /// once per room.
    /// </summary>
    public event Action<string> RoomResumed;

    /// <summary>The room is gone — closed, or the connection dropped for good. Runs on the
    /// main thread, once per room.</summary>
    public event Action RoomClosed;
    public event Action<PlayerInfo> PlayerJoined;
    public event Action<PlayerInfo> PlayerDisconnected;
    public event Action<PlayerInfo> PlayerReconnected;
    public event Action<ReceivedInput> InputReceived;

    /// <summary>The connection dropped and is reconnecting. Runs on the main thread, once
    /// per drop.</summary>
    public event Action ConnectionLost;

    /// <summary>The connection came back and the room is rejoined.</summary>
    public event Action HostRejoined;

    /// <summary>
    /// SignalR runs its handlers on worker threads, so every handler here queues its work, and
    /// Update runs it on the main thread in the order it was queued.
    /// </summary>
    private readonly ConcurrentQueue<Action> mainThreadQueue = new();
    public int MaxPlayers => SettingsFiles.Options.MaxPlayers;

    /// <summary>Runs once, when the hub closes the connection because this version of the
    /// game is out of date.</summary>
    public event Action OutdatedTurnedAway;
    public bool Outdated { get; private set; }

    /// <summary>Runs once, if the check after connecting finds the chosen edition is
    /// discontinued.</summary>
    public event Action EditionPausedFound;

    /// <summary>Whether the chosen edition was found discontinued.</summary>
    public bool EditionPaused { get; private set; }

    /// <summary>The room's code, once the room is created.</summary>
    public string RoomCode { get; private set; }

    /// <summary>Whether the room's games hide profanity, from the player options — set
    /// when the room is created or resumed.</summary>
    public bool FilterProfanity { get; private set; }

    /// <summary>The host's secret for the room, once it's created — sent with every call
    /// that acts on the room.</summary>
    public string HostToken { get; private set; }

    /// <summary>The room's topics, once the room is created or resumed.</summary>
    public TopicInfo[] Topics { get; private set; }

    private HubConnection connection;
    private Task connected;
    private int mainThreadId;

    private void Start()
    {
        // Start runs on the main thread, so this id is the one Log compares against to report
        // which thread a message came from.
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        connection = new HubConnectionBuilder()
            .WithUrl(WithVersion(SettingsFiles.Server.HubUrl))
            .WithKeepAliveInterval(TimeSpan.FromSeconds(4))
            .WithAutomaticReconnect(new RetryForHostGrace())
            .Build();
        connection.Reconnecting += _ =>
        {
            mainThreadQueue.Enqueue(() =>
            {
                Log("Connection lost — reconnecting");
                ConnectionLost?.Invoke();
            });
            return Task.CompletedTask;
        };
        // This runs on a worker thread, so RejoinRoomAsync queues everything it raises.
        connection.Reconnected += _ => RejoinRoomAsync();
        connection.Closed += error =>
        {
            // Matched against the hub's exact text, so a change to that message stops the check.
            // This is queued before LoseRoom, so Outdated is already true when RoomClosed's
            // subscribers run. A null error skips it.
            if (error?.Message.Contains(Protocol.OutdatedRefusal) == true)
                mainThreadQueue.Enqueue(TurnedAway);
            mainThreadQueue.Enqueue(() => LoseRoom("connection closed"));
            return Task.CompletedTask;
        };

        connection.On<string>("PressReceived", sender =>
        {
            // This runs on a worker thread; the event subscribers (the game) need the main thread.
            mainThreadQueue.Enqueue(() =>
            {
                Log($"Press from {sender}");
                PressReceived?.Invoke(sender);
            });
        });
        OnPlayerMessage("PlayerJoined", "joined", p => PlayerJoined?.Invoke(p));
        OnPlayerMessage("PlayerDisconnected", "disconnected", p => PlayerDisconnected?.Invoke(p));
        OnPlayerMessage("PlayerReconnected", "reconnected", p => PlayerReconnected?.Invoke(p));
        connection.On<ReceivedInput>("InputReceived", input =>
        {
            mainThreadQueue.Enqueue(() =>
            {
                Log($"Input from {input.PlayerId}: {input.Kind} \"{input.Value}\" at {input.ReceivedAt:HH:mm:ss.fff}");
                InputReceived?.Invoke(input);
            });
        });
        // When the hub sends RoomClosed and the connection later closes too, LoseRoom's null check
        // keeps RoomClosed to one raise.
        connection.On("RoomClosed", () => mainThreadQueue.Enqueue(() => LoseRoom("closed")));

        // CreateRoomAsync and ResumeRoomAsync await this task, so they wait for the connection. If
        // connecting failed, awaiting it rethrows that failure.
        connected = ConnectAsync();
    }

    private static string WithVersion(string url) => $"{url}{(url.Contains('?') ? '&' : '?')}{Protocol.QueryKey}={Protocol.Version}";

    /// <summary>The hub turned this version of the game away as out of date.</summary>
    private void TurnedAway()
    {
        Log($"Turned away: protocol {Protocol.Version} is out of date");
        Outdated = true;
        OutdatedTurnedAway?.Invoke();
    }

    /// <summary>Reconnected after a drop: rejoin silently. Failing to loses the room.</summary>
    private async Task RejoinRoomAsync()
    {
        // With no room there is nothing to rejoin. The code is copied so the log names the room
        // that was rejoined, even if RoomCode changes meanwhile.
        if (RoomCode is not { } code) return;
        try
        {
            await connection.InvokeAsync("RejoinHost", code, HostToken);
            mainThreadQueue.Enqueue(() =>
            {
                Log($"Back in room {code} ({connection.ConnectionId})");
                HostRejoined?.Invoke();
            });
        }
        catch (Exception e)
        {
            mainThreadQueue.Enqueue(() => LoseRoom($"rejoin failed: {e.Message}"));
        }
    }

    /// <summary>
    /// This runs only on the main thread. Clearing RoomCode makes any later call a no-op, so
    /// RoomClosed fires once per room.
    /// </summary>
    private void LoseRoom(string reason)
    {
        if (RoomCode == null) return;
        Log($"Room {RoomCode} {reason}");
        RoomCode = null;
        HostToken = null;
        ErrorReporting.SetRoom(null);
        RoomClosed?.Invoke();
    }

    private void OnPlayerMessage(string message, string verb, Action<PlayerInfo> raise) =>
        connection.On<PlayerInfo>(message, player =>
        {
            mainThreadQueue.Enqueue(() =>
            {
                Log($"Player {player.Name} {verb} ({player.PlayerId})");
                raise(player);
            });
        });

    private async Task ConnectAsync()
    {
        await connection.StartAsync();
        Log($"Connected ({connection.ConnectionId})");
        // A special edition is checked with the hub: a discontinued one is reported.
        var edition = SettingsFiles.Edition;
        // With || short-circuiting, the regular edition never asks the hub.
        var playable = edition.IsRegular || !await connection.InvokeAsync<bool>("EditionDiscontinued", edition.Id);
        if (playable) return;
        mainThreadQueue.Enqueue(() =>
        {
            Log($"Edition {edition} is discontinued");
            EditionPaused = true;
            EditionPausedFound?.Invoke();
        });
    }

    /// <summary>Creates the room on the hub, sets its edition and profanity filter, gets
    /// its topics and announces its code.</summary>
    public async Task CreateRoomAsync()
    {
        await connected;
        var room = await connection.InvokeAsync<CreateRoomResult>("CreateRoom", MaxPlayers);
        // The code and token are stored before the calls below, which send them.
        RoomCode = room.RoomCode;
        HostToken = room.HostToken;
        ErrorReporting.SetRoom(RoomCode);
        var edition = SettingsFiles.Edition;
        if (!edition.IsRegular)
            await connection.InvokeAsync("SetEdition", RoomCode, HostToken, edition.Id);
        // The option is read once, here, so later changes to it reach only the next room.
        FilterProfanity = OptionsMenu.FilterProfanity;
        await connection.InvokeAsync("SetProfanityFilter", RoomCode, HostToken, FilterProfanity);
        Topics = await connection.InvokeAsync<TopicInfo[]>("GetTopics", RoomCode, HostToken);
        Log($"Room {room.RoomCode} created (max {MaxPlayers} players, filter {(FilterProfanity ? "on" : "off")}, edition {edition}, " +
            $"{Topics.Length} topics: {string.Join(", ", Topics.Select(t => t.Id))})");
        // This is raised without the queue, so it runs wherever the awaits resume: the main thread
        // when this was called from it.
        RoomCreated?.Invoke(room.RoomCode);
    }

    /// <summary>Rejoins, as host, a room that was already made — after a fresh launch,
    /// with its code and host token.</summary>
    public async Task ResumeRoomAsync(string roomCode, string hostToken)
    {
        await connected;
        // RejoinHost goes first, so if it throws, RoomCode and HostToken keep their earlier
        // values.
        await connection.InvokeAsync("RejoinHost", roomCode, hostToken);
        RoomCode = roomCode;
        HostToken = hostToken;
        ErrorReporting.SetRoom(RoomCode);
        FilterProfanity = OptionsMenu.FilterProfanity;
        await connection.InvokeAsync("SetProfanityFilter", RoomCode, HostToken, FilterProfanity);
        Topics = await connection.InvokeAsync<TopicInfo[]>("GetTopics", RoomCode, HostToken);
        Log($"Room {roomCode} resumed after a restart");
        RoomResumed?.Invoke(roomCode);
    }

    /// <summary>Records the questions already seen, server-side, so later questions skip
    /// them. The list goes over in chunks of 2000.</summary>
    public async Task MarkQuestionsSeenAsync(IReadOnlyList<string> ids)
    {
        // A list of 4500 ids goes over in three calls: 2000, 2000 and 500. An empty list makes no
        // call and logs nothing.
        for (var i = 0; i < ids.Count; i += 2000)
            await connection.InvokeAsync("MarkQuestionsSeen", RoomCode, HostToken,
                ids.Skip(i).Take(2000).ToArray());
        if (ids.Count > 0) Log($"Marked {ids.Count} questions as already had");
    }

    /// <summary>
    /// Gets the round's trivia questions from the hub.
    /// </summary>
    /// <param name="topic">The topic id to pull from.</param>
    /// <param name="count">How many questions to ask for.</param>
    public async Task<TriviaQuestion[]> GetQuestionsAsync(string topic, int count)
    {
        var questions = await connection.InvokeAsync<TriviaQuestion[]>("GetQuestions", RoomCode, HostToken, topic, count);
        Log($"Got {questions.Length} questions, first: \"{questions.FirstOrDefault()?.Question}\" ({questions.FirstOrDefault()?.Type})");
        return questions;
    }

    /// <summary>Gets the final question for a topic from the hub.</summary>
    public async Task<TriviaQuestion> GetFinalQuestionAsync(string topic)
    {
        var question = await connection.InvokeAsync<TriviaQuestion>("GetFinalQuestion", RoomCode, HostToken, topic);
        Log($"Got the final question: \"{question.Question}\" ({question.Type})");
        return question;
    }

    /// <summary>Points every phone to a named screen with its data. Returns the time the
    /// hub gives back.</summary>
    public Task<DateTimeOffset> SetScreenAsync(string screen, Dictionary<string, object> data) =>
        connection.InvokeAsync<DateTimeOffset>("HostSetScreen", RoomCode, HostToken, new SetScreen(screen, WithLook(data)));

    /// <summary>Points one player's phone to a named screen with its data.</summary>
    public Task SetScreenForAsync(string playerId, string screen, Dictionary<string, object> data) =>
        connection.InvokeAsync("HostSetScreenFor", RoomCode, HostToken, new SetScreenFor(playerId, screen, WithLook(data)));

    /// <summary>
    /// Adds a special edition's theme colours to a screen's data, for the phones to draw
    /// with; the regular edition adds none.
    /// </summary>
    private static Dictionary<string, object> WithLook(Dictionary<string, object> data)
    {
        var edition = SettingsFiles.Edition;
        if (!edition.IsRegular)
        {
            // This writes into the caller's dictionary and replaces any "theme" entry already
            // there.
            data["theme"] = edition.Theme.Roles().ToDictionary(r => r.Role, r => r.Value);
        }
        return data;
    }

    /// <summary>Closes the room to new players.</summary>
    public Task LockRoomAsync() =>
        connection.InvokeAsync("LockRoom", RoomCode, HostToken);

    /// <summary>Kicks a player from the room.</summary>
    public Task RemovePlayerAsync(string playerId) =>
        connection.InvokeAsync("RemovePlayer", RoomCode, HostToken, playerId);

    /// <summary>Resets the room's expiry, for starting a new game.</summary>
    public Task ResetExpiryAsync() =>
        connection.InvokeAsync<DateTimeOffset>("ResetExpiry", RoomCode, HostToken);

    /// <summary>Sends the room's tally to the hub.</summary>
    public Task SetTallyAsync(Tally tally) =>
        connection.InvokeAsync("HostSetTally", RoomCode, HostToken, tally);

    /// <summary>Asks the hub to close the room.</summary>
    public Task CloseRoomAsync() =>
        connection.InvokeAsync("CloseRoom", RoomCode, HostToken);

    private void Update()
    {
        // Actions queued while this loop runs also run in this frame.
        while (mainThreadQueue.TryDequeue(out var action))
            action();
    }

    private void OnApplicationQuit()
    {
        // The close is skipped with no room or with the connection down. Wait gives up after two
        // seconds, and quitting goes on. A failed call surfaces here as an exception and is
        // logged.
        if (RoomCode == null || connection.State != HubConnectionState.Connected) return;
        // Quitting closes the room, waiting at most two seconds for the hub.
        try { CloseRoomAsync().Wait(TimeSpan.FromSeconds(2)); }
        catch (Exception e) { Debug.LogException(e); }
    }

    /// <summary>
    /// Being async void, Unity doesn't wait for this, so disposal finishes after the object is
    /// gone.
    /// </summary>
    private async void OnDestroy()
    {
        if (connection != null)
            await connection.DisposeAsync();
    }

    private void Log(string message) =>
        Debug.Log($"[Hub] {message} — main thread: {Thread.CurrentThread.ManagedThreadId == mainThreadId}");

    /// <summary>Retries the connection, immediately at first, then every two seconds, for
    /// five minutes.</summary>
    private class RetryForHostGrace : IRetryPolicy
    {
        private static readonly TimeSpan Grace = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Elapsed time counts from the drop: one retry at once, then one every 2 s. At five
        /// minutes null ends reconnecting, the connection raises Closed, and the room is lost.
        /// </summary>
        public TimeSpan? NextRetryDelay(RetryContext context) =>
            context.ElapsedTime >= Grace ? null :
            context.PreviousRetryCount == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(2);
    }
}
