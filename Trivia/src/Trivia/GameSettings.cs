using System.Text.Json;
using Trivia.Contracts;

namespace Trivia;

// The rules of the game, which StreamingAssets/scoring.json and gameoptions.json (kebab-case) can change.
public class ScoringSettings
{
    public double CorrectAnswer { get; set; }
    public double SpeedBonus { get; set; }

    // multiplied into a round's score: [1, 2, 3] doubles the second round and triples the last
    public double[]? RoundMultipliers { get; set; }
}

/// <summary>
/// Numeric options are 0 when the file leaves them out; only FinalQuestion defaults on.
/// </summary>
public class GameOptions
{
    public int NumberOfRounds { get; set; }

    public int QuestionsPerRound { get; set; }
    public float TimeToAnswer { get; set; }
    public float RevealSeconds { get; set; }
    public float ScoreboardSeconds { get; set; }
    public float RoundIntroSeconds { get; set; }

    // the final question, after the regular questions
    public bool FinalQuestion { get; set; } = true;
    public float FinalWagerSeconds { get; set; }
    public float FinalAnswerSeconds { get; set; }
    public float FinalRevealSeconds { get; set; }
    public int MaxPlayers { get; set; }

    // the questions of the regular rounds
    public int QuestionsPerGame => NumberOfRounds * QuestionsPerRound;

    public int MinPlayersToStart { get; set; }
}

// server.json: where the hub is, how players reach it, and Sentry's settings
public class ServerSettings
{
    public string HubUrl { get; set; }
    public string JoinUrl { get; set; }
    public string SentryDsn { get; set; }
    public string SentryEnvironment { get; set; }

    // The hub url's host names the deployment; any other plain-http hub is a laptop.
    public string Environment => Uri.TryCreate(HubUrl, UriKind.Absolute, out var hub)
        ? hub.Host switch
        {
            "api.gamehub.example" => "Prod",
            "api-test.gamehub.example" => "Test",
            _ when hub.Scheme == "http" => "Laptop",
            _ => "Other",
        }
        : "Other";

    public string SpeechUrl(string questionId) => new Uri(new Uri(HubUrl), $"/speech/{questionId}.mp3").ToString();

    /// <summary>
    /// networkAddress is called only when JoinUrl is blank.
    /// </summary>
    public string JoinLink(string roomCode, Func<string> networkAddress) => JoinPage(networkAddress) + "?room=" + roomCode;

    public string JoinAddress(Func<string> networkAddress) => PageAddress("join", networkAddress);

    public string PageAddress(string page, Func<string> networkAddress)
    {
        var address = Site(networkAddress) + "/" + page;
        return address[(address.IndexOf("://", StringComparison.Ordinal) + 3)..];
    }

    private string JoinPage(Func<string> networkAddress) => Site(networkAddress) + "/join";

    /// <summary>
    /// A set JoinUrl wins, trimmed so the page gets a single slash; otherwise the address
    /// networkAddress gives, with the hub's port.
    /// </summary>
    private string Site(Func<string> networkAddress) => !string.IsNullOrWhiteSpace(JoinUrl)
        ? JoinUrl.TrimEnd('/')
        : $"http://{networkAddress()}:{new Uri(HubUrl).Port}";
}

// edition.json: which edition of the quiz this machine runs - its id, its name and its theme colours
public class EditionSettings
{
    /// <summary>
    /// IsRegular is true for this empty id, which Problem() would reject.
    /// </summary>
    public static readonly EditionSettings Regular = new() { Id = "", Name = "" };
    /// <summary>
    /// Lowercase words joined by single hyphens: "new-year" passes; "-x", "a--b" and "Xmas" fail.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex IdPattern = new("^[a-z0-9]+(-[a-z0-9]+)*$");

    public string Id { get; set; }
    public string Name { get; set; }
    public EditionTheme Theme { get; set; } = new();
    public bool IsRegular => string.IsNullOrEmpty(Id);

    /// What's wrong with this file, or null if the edition's name, id and colours are usable.
    public string? Problem()
    {
        // Checks stop at the first problem, so the file's problems are reported one at a time.
        if (string.IsNullOrEmpty(Id) || !IdPattern.IsMatch(Id))
            return $"edition.json's id \"{Id}\" must be lowercase letters, digits and hyphens, e.g. \"chanukah\".";
        if (string.IsNullOrWhiteSpace(Name))
            return $"edition.json for \"{Id}\" needs a name, e.g. \"Chanukah Edition\".";
        return Theme.Problem();
    }

    public override string ToString() => IsRegular ? "regular" : $"{Name} ({Id})";
}

// The colours an edition paints with, each named by its role in the file.
public class EditionTheme
{
    /// <summary>
    /// Exactly six hex digits after "#": "#FFF" and "#FFFFFF80" fail.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex HexPattern = new("^#[0-9A-Fa-f]{6}$");

    public string Background { get; set; } = "#101010";
    public string Panel { get; set; } = "#1E1E1E";
    public string Track { get; set; } = "#2A2A2A";
    public string Line { get; set; } = "#3A3A3A";
    public string Accent { get; set; } = "#FFB612";
    public string AccentEdge { get; set; } = "#A87500";
    public string DeepAccent { get; set; } = "#8A6100";
    public string PressedAccent { get; set; } = "#D99A00";
    public string Text { get; set; } = "#FFFFFF";
    public string SoftText { get; set; } = "#BDBDBD";
    public string MutedText { get; set; } = "#9A9A9A";
    public string TextOnAccent { get; set; } = "#101010";

    /// <summary>
    /// Role names are the kebab-case keys these properties are read from, so a message names the
    /// key to edit.
    /// </summary>
    public (string Role, string? Value)[] Roles() =>
    [
        ("background", Background), ("panel", Panel), ("track", Track), ("line", Line),
        ("accent", Accent), ("accent-edge", AccentEdge), ("deep-accent", DeepAccent),
        ("pressed-accent", PressedAccent), ("text", Text), ("soft-text", SoftText),
        ("muted-text", MutedText), ("text-on-accent", TextOnAccent),
    ];

    /// What's wrong with these colours, or null if every one of them is a colour.
    public string? Problem()
    {
        // A value is null only when the file sets it to null; an omitted key keeps its default.
        foreach (var (role, value) in Roles())
            if (value is null || !HexPattern.IsMatch(value))
                return $"edition.json's theme \"{role}\" must be a colour like \"#5AB0FF\", not \"{value}\".";
        return null;
    }
}

// Reads the kebab-case settings files and checks them against each other.
public static class GameSettings
{
    /// <summary>
    /// Keys are matched case-sensitively in lowercase kebab-case: RoundMultipliers reads
    /// "round-multipliers".
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.KebabCaseLower };

    public static T? Parse<T>(string json) => JsonSerializer.Deserialize<T>(json, Json);

    /// What's wrong with these settings taken together, or null: scoring.json needs a round
    /// multiplier for every round a game can have, and at least three.
    public static string? Problem(ScoringSettings scoring, GameOptions options)
    {
        var multipliers = scoring.RoundMultipliers?.Length ?? 0;
        // At least three even when fewer rounds are set: one round with [1, 2] still fails.
        var rounds = Math.Max(options.NumberOfRounds, 3);
        return multipliers >= rounds ? null
            : $"scoring.json has {multipliers} round-multipliers but a game can have {rounds} rounds — it needs one for each.";
    }
}

/// What survives a server restart: the room, its players and their scores, the game's choices,
/// the questions it drew and how far it had got.
public sealed class GameSnapshot
{
    /// <summary>
    /// IsFresh is strict, so a snapshot exactly five minutes old is stale.
    /// </summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Web defaults: camelCase names, read case-insensitively, unlike the kebab-case settings
    /// files.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public string? RoomCode { get; set; }
    public string? HostToken { get; set; }

    public List<SavedPlayer> Players { get; set; } = [];
    public string? Topic { get; set; }
    public DateTimeOffset SavedAt { get; set; }

    // The choices, so a resumed game asks exactly what the one that died was asking
    public int QuestionsPerRound { get; set; }
    public bool NoFinal { get; set; }

    // The whole game's draw, and the final question if there was one.
    public TriviaQuestion[]? Questions { get; set; }
    public TriviaQuestion? FinalQuestion { get; set; }

    // Which of Questions the game had reached, and whether it was at the final
    public int QuestionIndex { get; set; }
    public bool AtFinal { get; set; }

    public bool IsFresh(DateTimeOffset now) => now - SavedAt < MaxAge;

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    public static GameSnapshot? FromJson(string json) => JsonSerializer.Deserialize<GameSnapshot>(json, Json);

    public sealed class SavedPlayer
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public int Score { get; set; }
        public int RoundScore { get; set; }
    }
}
