namespace Trivia;

// The final round, pure: no timers, no state - the server applies them.
public static class FinalRound
{
    // A player wagers anything up to everything they have - 0 when they're on 0 or below.
    public static int MaxWager(int score) => Math.Max(score, 0);

    /// <summary>
    /// A wager below 0 becomes 0; one over the score becomes the score.
    /// </summary>
    public static int Clamp(int wager, int score) => Math.Clamp(wager, 0, MaxWager(score));

    /// <summary>
    /// Applies the wager as given, without clamping it.
    /// </summary>
    public static int Settle(int score, int wager, bool correct) => score + (correct ? wager : -wager);

    // Lowest score first, so the winner is revealed last.
    public static List<T> RevealOrder<T>(IEnumerable<T> players, Func<T, int> score) => players.OrderBy(score).ToList();
}
