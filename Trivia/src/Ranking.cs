/// <summary>Places for a list of scores: the most first, ties sharing a place and the next one counting past them
/// — and join order is how a tie is broken, so a list built join-first keeps it.</summary>
public static class Ranking
{
    public static List<(T Item, int Place)> Rank<T>(IEnumerable<T> items, Func<T, int> score)
    {
        // OrderByDescending is stable, so equal scores keep their input order.
        var ordered = items.OrderByDescending(score).ToList();
        var ranked = new List<(T Item, int Place)>();
        for (int i = 0; i < ordered.Count; i++)
            ranked.Add((ordered[i], i > 0 && score(ordered[i]) == score(ordered[i - 1]) ? ranked[i - 1].Place : i + 1));
        return ranked;
    }
}
