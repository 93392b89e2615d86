using System.Text.RegularExpressions;

namespace Trivia.Game;

// Hides the rude words in what a player typed before the TV shows it to the room: each listed
// word, whatever its case, becomes as many asterisks; everything around it stays as typed.
public static class ProfanityFilter
{
    /// <summary>
    /// Matched as whole words only, so "class" and "Scunthorpe" pass untouched.
    /// </summary>
    private static readonly string[] Words =
        ["arse", "arsehole", "ass", "asshole", "bastard", "bitch", "bollocks", "crap", "cunt", "damn", "dick", "fuck",
         "fucker", "fucking", "piss", "prick", "shit", "shite", "slut", "twat", "wanker", "whore"];

    private static readonly Regex Listed =
        new($@"\b({string.Join("|", Words)})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static string Mask(string reply) => Listed.Replace(reply, m => new string('*', m.Length));
}
