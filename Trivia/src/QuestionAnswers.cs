/// <summary>The answers being taken for one open question: who's being asked, who's answered, and when each answer came.
/// Closing the question stops anyone being let in.</summary>
public class QuestionAnswers
{
    private readonly HashSet<string> players;
    /// <summary>
    /// At most one entry per player. It keeps the reply and the caller-given arrival time.
    /// </summary>
    private readonly Dictionary<string, (string Value, DateTimeOffset At)> answers = new();

    public bool IsOpen { get; private set; } = true;

    /// <summary>
    /// The player set is fixed here. Duplicate ids collapse, and anyone joining later can't answer
    /// this question.
    /// </summary>
    public QuestionAnswers(IEnumerable<string> playerIds) => players = new HashSet<string>(playerIds);

    /// <summary>When the question began being asked — set by the caller; each answer's time is counted from it for the
    /// speed bonus.</summary>
    public DateTimeOffset? OpenedAt { get; set; }

    /// <summary>Records what a phone said, as of when the game received it — unless the question is closed, the phone
    /// isn't one of them, or they've already answered.</summary>
    public bool Take(string playerId, string value, DateTimeOffset receivedAt)
    {
        // The first answer wins. A second answer from the same phone is refused, not overwritten.
        // After Close even first answers are refused.
        if (!IsOpen || !players.Contains(playerId) || answers.ContainsKey(playerId)) return false;
        // Arrival time is taken as given, so the speed bonus counts from when the game received
        // the answer, not from the phone's clock.
        answers[playerId] = (value, receivedAt);
        return true;
    }

    /// <summary>Stops taking answers: nobody comes in from here.</summary>
    public void Close() => IsOpen = false;

    /// <summary>
    /// Still true after Close, so a closed question still shows who got in.
    /// </summary>
    public bool HasAnswered(string playerId) => answers.ContainsKey(playerId);

    /// <summary>
    /// True when every given player has answered; nobody to wait for is all in.
    /// </summary>
    public bool AllAnswered(IEnumerable<string> playerIds) => playerIds.All(answers.ContainsKey);

    /// <summary>What a player answered, or null if they didn't (or aren't playing).</summary>
    public string? AnswerOf(string playerId) =>
        answers.TryGetValue(playerId, out var a) ? a.Value : null;

    /// <summary>Whether a player's answer counts, against the offered right answers (as the game words them).</summary>
    public bool IsCorrect(string playerId, IReadOnlyList<string> accepted) =>
        answers.TryGetValue(playerId, out var a) && AnswerMatcher.IsCorrect(a.Value, accepted);

    /// <summary>Every reply, right or wrong, as words — what the reveal puts on every screen.</summary>
    public IReadOnlyDictionary<string, string> Replies =>
        answers.ToDictionary(a => a.Key, a => a.Value.Value);

    /// <summary>What a player scores for the question, by how many seconds their answer took from the moment it was asked —
    /// nothing if they didn't answer or answered wrong.</summary>
    public ScoreBreakdown Score(string playerId, IReadOnlyList<string> accepted, double timeToAnswer, int round, ScoringSettings settings) =>
        Score(playerId, IsCorrect(playerId, accepted) ? 1 : 0, timeToAnswer, round, settings);

    /// <summary>What a player scores for the question by how close their answer was (0-1 — see PartialCredit), by how many
    /// seconds it took (see Scoring); with no answer or no open time, it counts as taking no time.</summary>
    public ScoreBreakdown Score(string playerId, double credit, double timeToAnswer, int round, ScoringSettings settings) =>
        Scoring.Score(credit,
            answers.TryGetValue(playerId, out var a) && OpenedAt is { } opened ? (a.At - opened).TotalSeconds : 0,
            timeToAnswer, round, settings);
}
