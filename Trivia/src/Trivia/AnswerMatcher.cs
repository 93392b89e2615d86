using System.Text;

namespace Trivia;

// Judges a typed answer against a question's accepted answers: a close one counts, and a
// totally different one is wrong.
public static class AnswerMatcher
{
    /// <summary>
    /// Each article keeps its trailing space, so only a whole first word goes: "answer" keeps its
    /// "a".
    /// </summary>
    private static readonly string[] Articles = ["the ", "a ", "an "];
    // a plural of an accepted answer still counts. Only straight plurals count: no consonant-doubling
    // or y->ies rules.
    private static readonly string[] PluralEndings = ["s", "es"];

    /// <summary>
    /// Typos are counted against the normalized accepted answer: "london" (6) allows one, so
    /// "londn" passes.
    /// </summary>
    public static bool IsCorrect(string typed, IEnumerable<string> accepted)
    {
        var answer = Normalize(typed);
        // An answer that normalizes to nothing is always wrong.
        return answer.Length > 0 && accepted.Any(a => IsClose(answer, Normalize(a)));
    }

    // Two answers are close when they differ by no more than the typos the accepted answer's length
    // allows: a transposed pair or a missing letter costs one edit.
    public static bool IsClose(string answer, string accepted) =>
        answer == accepted || PluralEndings.Any(s => answer == accepted + s || accepted == answer + s) ||
        // numbers name quantities: two sums may differ by one and that must still be wrong
        !answer.Any(char.IsDigit) && !accepted.Any(char.IsDigit) &&
        Distance(answer, accepted) <= TyposAllowed(accepted.Length);

    // Short answers get none: one edit changes the answer entirely - "Shed" is not "Shod".
    public static int TyposAllowed(int length) => length switch { <= 4 => 0, <= 7 => 1, _ => 2 };

    // Punctuation, extra spaces and capital letters don't count.
    public static string Normalize(string text)
    {
        var letters = new StringBuilder(text.Length);
        foreach (var ch in text.ToLowerInvariant())
            letters.Append(char.IsLetterOrDigit(ch) ? ch : ' ');

        // Rejoining the split words leaves single spaces: "Rock & Roll!" becomes "rock roll".
        var words = string.Join(' ', letters.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));

        // A leading article is stripped too - "the dice" is "dice".
        var article = Articles.FirstOrDefault(a => words.StartsWith(a, StringComparison.Ordinal));
        return article is null ? words : words[article.Length..];
    }

    // Damerau-Levenshtein: inserting, deleting, substituting or transposing one letter is one edit.
    private static int Distance(string a, string b)
    {
        // cost[i, j] is the fewest edits from a's first i characters to b's first j.
        var cost = new int[a.Length + 1, b.Length + 1];
        for (var i = 0; i <= a.Length; i++) cost[i, 0] = i;
        for (var j = 0; j <= b.Length; j++) cost[0, j] = j;

        for (var i = 1; i <= a.Length; i++)
            for (var j = 1; j <= b.Length; j++)
            {
                var sub = a[i - 1] == b[j - 1] ? 0 : 1;
                cost[i, j] = Math.Min(Math.Min(cost[i - 1, j] + 1, cost[i, j - 1] + 1), cost[i - 1, j - 1] + sub);
                // A swapped adjacent pair costs one edit: "hte" is one from "the".
                if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
                    cost[i, j] = Math.Min(cost[i, j], cost[i - 2, j - 2] + 1);
            }

        return cost[a.Length, b.Length];
    }
}
