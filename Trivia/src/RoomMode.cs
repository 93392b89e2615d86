/// <summary>How a few show and a crowd doesn't: past this many, the scoreboards stop showing the whole room — the top few
/// in the bar, the newest in the lobby. Pure.</summary>
public static class RoomMode
{
    /// <summary>Every player shown in these — names and points up front.</summary>
    public const int FocusedMaxPlayers = 16;

    /// <summary>
    /// Strictly greater, so exactly 16 players is still a focused room.
    /// </summary>
    public static bool IsCommunity(int players) => players > FocusedMaxPlayers;

    /// <summary>The players the lobby shows by name — all of them in a focused room; in a crowd, the newest to join.</summary>
    public static IReadOnlyList<T> LobbyShown<T>(IReadOnlyList<T> joinOrder) =>
        IsCommunity(joinOrder.Count) ? joinOrder.Skip(joinOrder.Count - FocusedMaxPlayers).ToList() : joinOrder;

    /// <summary>The places the scoreboard bar shows: the whole room (all its players already fit), or — in a crowd — the
    /// top few.</summary>
    public static IReadOnlyList<T> TopShown<T>(IReadOnlyList<T> bestFirst) =>
        IsCommunity(bestFirst.Count) ? bestFirst.Take(FocusedMaxPlayers).ToList() : bestFirst;
}
