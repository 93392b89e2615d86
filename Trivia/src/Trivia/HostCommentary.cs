namespace Trivia;

// The quiz host's own lines, kept out of Game itself: which answer or score moment earns a remark
// - each clip at most once per game, and not every time even then - has nothing to do with sockets.
// A moment's clips are named <moment>-1..N; absent clips are fine - the host says nothing.
public class HostCommentary
{
    public const string GameStart = "game-start";
    public const string AllRight = "all-right";
    public const string NoneRight = "none-right";
    public const string OneRight = "one-right";
    public const string NewLeader = "new-leader";
    public const string CloseRace = "close-race";
    public const string Runaway = "runaway";
    public const string Tie = "tie";
    public const string BeforeFinal = "before-final";
    public const string Lobby = "lobby";

    /// <summary>
    /// Gaps between first and second: 40 to 35 is close; 60 to 20 runs away; 60 to 35 is neither.
    /// </summary>
    public const int CloseGap = 10;
    public const int RunawayGap = 30;

    // A moment's remark is skipped a quarter of the time, except at the game's start and before
    // the final. An edition's own clips carry its id in front ("us-game-start").
    private const double SkipChance = 0.25;

    private readonly IReadOnlyDictionary<string, int> lineCounts;
    private readonly Random random;
    private readonly string edition;
    /// <summary>
    /// Clips already said this game; only NewGame forgets them.
    /// </summary>
    private readonly HashSet<string> said = [];

    public HostCommentary(IReadOnlyDictionary<string, int> lineCounts, Random random, string edition = "")
    {
        this.lineCounts = lineCounts;
        this.random = random;
        this.edition = edition;
    }

    public void NewGame() => said.Clear();

    // The moment that calls for a remark after one question's answers are in: everyone right most
    // of all, then one right among at least three, then nobody right.
    public static string? AfterReveal(int players, int right) => right switch
    {
        _ when players >= 2 && right == players => AllRight,
        1 when players >= 3 => OneRight,
        0 when players >= 1 => NoneRight,
        _ => null,
    };

    public static string? OnScoreboard(IReadOnlyDictionary<string, int> scores, IReadOnlyCollection<string> previousLeaders)
    {
        var ranked = scores.OrderByDescending(s => s.Value).ToList();
        // No remark while the top score is 0 or below, as before anyone has scored.
        if (ranked.Count == 0 || ranked[0].Value <= 0)
            return null;

        var leaders = Leaders(scores);
        // A tie for the lead outranks a new leader.
        if (leaders.Count > 1)
            return Tie;
        // An empty previousLeaders, as at the first scoreboard, never gives a new leader.
        if (previousLeaders.Count > 0 && !previousLeaders.Contains(leaders[0]))
            return NewLeader;

        if (ranked.Count < 2)
            return null;
        var (first, second) = (ranked[0].Value, ranked[1].Value);

        if (first - second <= CloseGap) return CloseRace;
        // Both are needed: 100 to 60 is 40 ahead but not double.
        if (first - second >= RunawayGap && first >= 2 * second) return Runaway;
        return null;
    }

    public static List<string> Leaders(IReadOnlyDictionary<string, int> scores) =>
        scores.Count == 0 ? [] : scores.Where(s => s.Value == scores.Values.Max()).Select(s => s.Key).ToList();

    // Picks an unsaid clip for the moment from the general clips and the edition's own.
    public string? Pick(string moment)
    {
        // The null from AfterReveal or OnScoreboard can be passed straight in.
        if (moment == null)
            return null;

        var editionLines = Clips(edition == "" ? null : edition + "-" + moment);
        var lines = Clips(moment).Concat(editionLines).ToList();
        if (lines.Count == 0)
            return null;
        if (moment != GameStart && moment != BeforeFinal && random.NextDouble() < SkipChance)
            return null;

        // The game's opening line comes from the edition's own clips while any are left unsaid.
        var freshEdition = editionLines.Where(c => !said.Contains(c)).ToList();
        var fresh = moment == GameStart && freshEdition.Count > 0
            ? freshEdition
            : lines.Where(c => !said.Contains(c)).ToList();
        // Once every clip of a moment has been said, it stays silent until NewGame.
        if (fresh.Count == 0)
            return null;

        var clip = fresh[random.Next(fresh.Count)];
        said.Add(clip);
        return clip;
    }

    /// <summary>
    /// A count of 3 for "tie" gives "tie-1" to "tie-3"; an unknown moment gives none.
    /// </summary>
    private List<string> Clips(string? moment) =>
        moment != null && lineCounts.TryGetValue(moment, out var count)
            ? Enumerable.Range(1, count).Select(n => $"{moment}-{n}").ToList()
            : [];
}
