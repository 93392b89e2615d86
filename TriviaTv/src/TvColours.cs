using UnityEngine;

/// <summary>
/// The one palette for everything the room shows, so every screen draws from the same colours.
/// </summary>
public static class TvColours
{
    /// <summary>From the loaded edition, so its theme reaches the board, the timer, and the chips.</summary>
    static EditionTheme Theme => SettingsFiles.Edition.Theme;

    /// <summary>
    /// Every property reads the theme afresh, so switching editions recolours without a cache to
    /// clear.
    /// </summary>
    public static string Accent => Theme.Accent;
    public static string Muted => Theme.MutedText;
    public static readonly Color Black = Rgb(16, 16, 16);
    public static Color Panel => Parse(Theme.Panel);

    /// <summary>The theme's track colour.</summary>
    public static Color Track => Parse(Theme.Track);

    /// <summary>
    /// The last hex pair is alpha, so these two are translucent white.
    /// </summary>
    public const string Unpicked = "#FFFFFFAA";
    public const string Disconnected = "#FFFFFF66";

    public static Color MutedFill => Parse(Theme.MutedText);
    public static Color AccentFill => Parse(Theme.Accent);
    public static Color AccentEdge => Parse(Theme.AccentEdge);
    public static Color DeepAccent => Parse(Theme.DeepAccent);
    public static Color TimerNormal => AccentFill;
    public static readonly Color TimerNearlyUp = Rgb(230, 57, 53);
    public const string DroppedLine = "#FF6B6B";
    /// <summary>
    /// TextMeshPro rich-text tags; they show as raw text unless richText is on.
    /// </summary>
    public const string CorrectMark = "<color=#4CFF7A>✔</color>";
    public const string WrongMark = "<color=#FF6B6B>✘</color>";

    // One colour per answer option, with a darker edge for each.
    public static readonly Color[] Answers =
    {
        Rgb(255, 182, 18),   // A amber
        Rgb(56, 189, 248),   // B sky
        Rgb(244, 114, 182),  // C pink
        Rgb(163, 230, 53),   // D lime
        Rgb(167, 139, 250),  // E violet
        Rgb(251, 146, 60),  // F orange
    };
    /// <summary>
    /// Must keep the same length and order as Answers, since NewTile indexes both with the same
    /// number.
    /// </summary>
    public static readonly Color[] AnswerEdges =
    {
        Rgb(168, 117, 0),
        Rgb(26, 127, 174),
        Rgb(178, 62, 126),
        Rgb(108, 158, 27),
        Rgb(111, 83, 201),
        Rgb(184, 94, 18),
    };

    /// <summary>Each player's colour, taken from the answer colours by seat.</summary>
    public static Color Seat(int seat) => Answers[seat % Answers.Length];

    public static Color Parse(string hex)
    {
        // A theme value that won't parse shows up as magenta instead of throwing.
        return ColorUtility.TryParseHtmlString(hex, out var colour) ? colour : Color.magenta;
    }

    static Color Rgb(byte r, byte g, byte b) => new Color32(r, g, b, 255);
}
