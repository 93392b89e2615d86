/// <summary>The letter a player's portrait stands in for: the first letter (or digit) they wrote, in caps — "?" if they
/// wrote a name of nothing but punctuation. Pure.</summary>
public static class PlayerBadge
{
    private const string NoLetter = "?";

    /// <summary>
    /// An empty name or one with only punctuation or spaces gets "?".
    /// </summary>
    public static string Letter(string name)
    {
        // Leading spaces and punctuation are skipped, so " !bo" shows "B".
        foreach (var c in name)
            if (char.IsLetterOrDigit(c)) return char.ToUpperInvariant(c).ToString();
        return NoLetter;
    }
}
