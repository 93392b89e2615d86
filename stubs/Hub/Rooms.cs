// Stand-in for the game's hub server: the rooms, kept in memory, and the question bank read from questions.json.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Trivia.Contracts;

namespace HubStandIn;

/// <summary>The settings: the protocol version a connection must carry and the discontinued editions.</summary>
internal record HubSettings(int ProtocolVersion, IReadOnlySet<string> DiscontinuedEditions);

internal class Player(string id, string name, string token)
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string Token { get; } = token;
    public bool Connected { get; set; } = true;
    /// <summary>This phone's own screen (HostSetScreenFor), with the sequence number it was set at.</summary>
    public (string? Screen, object? Data, long Seq) Screen { get; set; }
    public PlayerInfo Info => new(Id, Name);
}

internal class Room(string code, string hostToken, int maxPlayers)
{
    public string Code { get; } = code;
    public string HostToken { get; } = hostToken;
    public int MaxPlayers { get; } = maxPlayers;
    public string? HostConnectionId { get; set; }
    public string? Edition { get; set; }
    public bool FilterProfanity { get; set; }
    public bool Locked { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    public HashSet<string> Seen { get; } = [];
    public Dictionary<string, Player> Players { get; } = [];
    public int PlayersEverJoined { get; set; }
    /// <summary>Every phone's screen (HostSetScreen), with the sequence number it was set at.</summary>
    public (string? Screen, object? Data, long Seq) Screen { get; set; }
    public Tally? Tally { get; set; }
}

/// <summary>A refusal with its reason; the phone endpoints turn it into 400 or 404.</summary>
internal class Refusal(string reason, bool notFound = false) : Exception(reason)
{
    public bool NotFound { get; } = notFound;
}

/// <summary>
/// Every room and every open hub connection. One lock guards the rooms; callers send their
/// events after leaving it.
/// </summary>
internal class RoomStore
{
    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(4);
    private readonly object gate = new();
    private readonly Dictionary<string, Room> rooms = [];
    private readonly Dictionary<string, (Room Room, Player Player)> tokens = [];
    private long sequence;

    /// <summary>Open hub connections by id, so a host's can be cut (Abort) as a network drop would.</summary>
    public System.Collections.Concurrent.ConcurrentDictionary<string, HubCallerContext> Connections { get; } = new();

    public static string Secret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    /// <summary>Runs an action on the rooms under the lock.</summary>
    public T With<T>(Func<T> action)
    {
        lock (gate) return action();
    }

    public Room Create(int maxPlayers)
    {
        lock (gate)
        {
            string code;
            do code = string.Concat(Enumerable.Range(0, 4).Select(_ => (char)('A' + Random.Shared.Next(26))));
            while (rooms.ContainsKey(code));
            var room = new Room(code, Secret(), maxPlayers) { ExpiresAt = DateTimeOffset.UtcNow + Lifetime };
            rooms[code] = room;
            return room;
        }
    }

    /// <summary>The room with this code (any case), or null when there is none or it has expired.</summary>
    public Room? Find(string? code)
    {
        lock (gate)
        {
            if (code == null || !rooms.TryGetValue(code.Trim().ToUpperInvariant(), out var room)) return null;
            if (room.ExpiresAt > DateTimeOffset.UtcNow) return room;
            Remove(room);
            return null;
        }
    }

    public (Room Room, Player Player) ByToken(string? token)
    {
        lock (gate)
        {
            if (token != null && tokens.TryGetValue(token, out var found) && Find(found.Room.Code) == found.Room)
                return found;
            throw new Refusal("unknown token: not a player in any room", notFound: true);
        }
    }

    public void Remove(Room room)
    {
        lock (gate)
        {
            rooms.Remove(room.Code);
            foreach (var player in room.Players.Values) tokens.Remove(player.Token);
        }
    }

    public Player Join(Room room, string? name)
    {
        lock (gate)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name)) throw new Refusal("a name is needed to join");
            if (room.Locked) throw new Refusal($"room {room.Code} is locked: its game has started");
            if (room.Players.Count >= room.MaxPlayers) throw new Refusal($"room {room.Code} is full ({room.MaxPlayers} players)");
            var player = new Player($"p{++room.PlayersEverJoined}", name, Secret());
            room.Players[player.Id] = player;
            tokens[player.Token] = (room, player);
            return player;
        }
    }

    public void Kick(Room room, string playerId)
    {
        lock (gate)
        {
            if (!room.Players.Remove(playerId, out var player)) throw new HubException($"no player {playerId} in room {room.Code}");
            tokens.Remove(player.Token);
        }
    }

    public long NextSequence() => Interlocked.Increment(ref sequence);
}

/// <summary>The question bank: topics, each with its regular and final questions, read once from questions.json.</summary>
internal class QuestionBank
{
    public record Topic(string Id, string Name, TriviaQuestion[] Questions, TriviaQuestion[] Finals);
    private record Bank(string? About, Topic[]? Topics);

    public IReadOnlyList<Topic> Topics { get; }

    private QuestionBank(IReadOnlyList<Topic> topics) => Topics = topics;

    public static QuestionBank Load(string path)
    {
        var topics = JsonSerializer.Deserialize<Bank>(File.ReadAllText(path), JsonSerializerOptions.Web)?.Topics
                     ?? throw new InvalidDataException($"{path}: no topics");
        var ids = new HashSet<string>();
        foreach (var q in topics.SelectMany(t => t.Questions.Concat(t.Finals)))
        {
            if (!ids.Add(q.Id)) throw new InvalidDataException($"{path}: question id {q.Id} is used twice");
            if (Problem(q) is { } problem) throw new InvalidDataException($"{path}: question {q.Id}: {problem}");
        }
        return new QuestionBank(topics);
    }

    /// <summary>What a question lacks for its type (TriviaQuestion's doc), or null.</summary>
    private static string? Problem(TriviaQuestion q) => q.Type switch
    {
        _ when string.IsNullOrWhiteSpace(q.Question) => "no question text",
        QuestionTypes.Typed when q.Answers is not { Count: > 0 } => "a typed question needs answers",
        QuestionTypes.TrueFalse when q.IsTrue == null => "a trueFalse question needs isTrue",
        QuestionTypes.Choice when q.Choices is not { Count: > 1 } || q.CorrectChoice is not { } c || c < 0 || c >= q.Choices.Count
            => "a choice question needs choices and a correctChoice among them",
        QuestionTypes.Number when q.Number == null || q.Min == null || q.Max == null || q.Number < q.Min || q.Number > q.Max
            => "a number question needs number, within min and max",
        QuestionTypes.Order when q.Items is not { Count: > 1 } => "an order question needs its items",
        QuestionTypes.OverUnder when q.Number == null || q.Line == null || q.Number == q.Line
            => "an overUnder question needs number and a line that differs from it",
        _ when !QuestionTypes.All.Contains(q.Type) => $"unknown type {q.Type}",
        _ => null
    };

    public Topic Find(string topic) =>
        Topics.FirstOrDefault(t => t.Id == topic) ?? throw new HubException($"unknown topic {topic}");

    /// <summary>Up to count questions: the unseen ones first, in random order, then seen ones (random) once those run out.</summary>
    public TriviaQuestion[] Draw(string topic, int count, IReadOnlySet<string> seen)
    {
        var questions = Find(topic).Questions;
        var unseen = questions.Where(q => !seen.Contains(q.Id)).ToArray();
        var again = questions.Where(q => seen.Contains(q.Id)).ToArray();
        Random.Shared.Shuffle(unseen);
        Random.Shared.Shuffle(again);
        return unseen.Concat(again).Take(Math.Max(count, 0)).ToArray();
    }

    public TriviaQuestion Final(string topic)
    {
        var finals = Find(topic).Finals;
        return finals.Length > 0 ? finals[Random.Shared.Next(finals.Length)] : throw new HubException($"topic {topic} has no final question");
    }
}
