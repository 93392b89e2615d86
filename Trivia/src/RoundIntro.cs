using System.Globalization;

/// <summary>How a round announces itself: number plus multiplier, on the TV and read aloud: "Round 2. Double points!"
/// — or just "Round 1!" when each right answer is worth what it says. Pure.</summary>
public static class RoundIntro
{
    /// <summary>The round's multiplier in words.</summary>
    public static string Points(double multiplier) => multiplier switch
    {
        1 => "Normal points",
        2 => "Double points!",
        3 => "Triple points!",
        _ => "×" + multiplier.ToString("0.#", CultureInfo.InvariantCulture) + " points!",
    };

    /// <summary>
    /// A multiplier of 1 drops the points phrase altogether, rather than saying "Normal points".
    /// </summary>
    public static string Spoken(int round, double multiplier) =>
        multiplier == 1 ? $"Round {round}!" : $"Round {round}. {Points(multiplier)}";

    /// <summary>The phones' banner: a nudge to get ready, with the round and its points.</summary>
    public static string PhoneMessage(int round, double multiplier)
    {
        var points = Points(multiplier);
        // Points never returns empty, so indexing [0] holds. "Double points!" becomes "double
        // points!", and "×1.5 points!" is unchanged.
        return $"Get ready — Round {round}, {char.ToLowerInvariant(points[0])}{points[1..]}";
    }
}
