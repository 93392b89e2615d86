namespace Trivia;

// The game-over leaderboard, lowest ranks first - so you earn the top.
public static class GameOverReveal
{
    // From this rank up the leaderboard is revealed one rank at a time.
    public const int OneAtATimeFrom = 3;

    /// The ranks revealed into, in order: one past the lowest rank first, then 4 if anyone ranks
    /// below the top three, then 3 and 2 where someone holds them, and 1 last.
    public static List<int> Steps(IEnumerable<int> ranks)
    {
        var all = ranks.ToList();
        // Starting past the lowest rank shows nobody at first. Ranks 1, 2, 2, 5 step through 6, 4,
        // 2, 1; no ranks give 1, 1.
        var steps = new List<int> { all.DefaultIfEmpty().Max() + 1 };
        if (all.Any(r => r > OneAtATimeFrom))
            steps.Add(OneAtATimeFrom + 1);
        for (var rank = OneAtATimeFrom; rank > 1; rank--)
            if (all.Contains(rank))
                steps.Add(rank);
        steps.Add(1);
        return steps;
    }

    public static bool IsShown(int rank, int shownFrom) => rank >= shownFrom;
}
