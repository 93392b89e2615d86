namespace Trivia;

// The room's player count, as the heading text every screen shows, so the VIP's screen and
// everyone else's never disagree.
public static class LobbyCount
{
    // The count turns yellow from the first value and red, with a note of the maximum, from the second.
    public const string Yellow = "#FFE135", Red = "#FF6B6B";
    /// <summary>
    /// 149 is plain, 150 to 189 yellow, 190 and up red; these thresholds don't follow max.
    /// </summary>
    public const int WarnFrom = 150, AlarmFrom = 190;

    public static string Heading(int count, int max)
    {
        var label = $"Players: {count}";
        if (count >= AlarmFrom)
            return $"<size=60%><color={Red}>Maximum allowed players is {max}</color></size>\n<color={Red}>{label}</color>";
        return count < WarnFrom ? label : $"<color={Yellow}>{label}</color>";
    }
}
