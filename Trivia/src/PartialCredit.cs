using System.Globalization;
using System.Linq;

/// <summary>How much a round is worth for answers that are close — 1 right, 0 wrong, in between close. Pure.</summary>
public static class PartialCredit
{
    /// <summary>The exact number counts for all of it; any other number, or no number at all, earns nothing.</summary>
    public static Dictionary<string, double> ByExactNumber(IReadOnlyDictionary<string, string> replies, double answer) =>
        replies.ToDictionary(r => r.Key, r => ParseNumber(r.Value) == answer ? 1.0 : 0.0);

    /// <summary>All of it for the right order, none of it otherwise — an arrangement is one thing: you have it or you
    /// don't.</summary>
    public static double ByWholeOrder(IReadOnlyList<string>? picked, IReadOnlyList<string> right) =>
        picked is not null && picked.SequenceEqual(right) ? 1.0 : 0.0;

    /// <summary>Reads what a player typed as a number: thousands separators and spaces aside, an invariant double —
    /// or nothing, which is no number at all.</summary>
    public static double? ParseNumber(string text) =>
        double.TryParse((text ?? "").Replace(",", "").Replace(" ", ""),
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var n) ? n : null;
}
