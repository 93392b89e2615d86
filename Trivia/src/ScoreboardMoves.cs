/// <summary>Where each row on the scoreboard comes from, after the rows have re-sorted as the round adds its points:
/// a row that was shown before records its old place, and a newcomer arrives from below with nothing to work off.
/// Pure — the TV plays it.</summary>
public static class ScoreboardMoves
{
    /// <summary>Each shown row's old place in the standings before the round: rows are indexes, shown ones first.</summary>
    public static List<int> From(IReadOnlyList<int> totalsBefore, int shown)
    {
        var before = OrderBefore(totalsBefore);
        // A row that sat at or below the shown places before gets -1, meaning it enters from
        // beneath. Totals [5, 10] with 2 shown give [1, 0].
        return Enumerable.Range(0, shown).Select(i => { var p = before.IndexOf(i); return p >= shown ? -1 : p; }).ToList();
    }

    /// <summary>Which previously-shown players fell below the shown places — each as (row index, old place).</summary>
    public static List<(int Row, int OldPlace)> Fallen(IReadOnlyList<int> totalsBefore, int shown) =>
        OrderBefore(totalsBefore).Take(shown).Select((row, oldPlace) => (row, oldPlace))
            .Where(r => r.row >= shown).ToList();

    /// <summary>Row indexes best first, join order breaking a tie — the order the shown rows displayed before this round.</summary>
    private static List<int> OrderBefore(IReadOnlyList<int> totalsBefore) =>
        totalsBefore.Select((total, i) => (total, i)).OrderByDescending(r => r.total)
            .ThenBy(r => r.i).Select(r => r.i).ToList();
}
