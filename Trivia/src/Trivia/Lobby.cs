using Trivia.Contracts;

namespace Trivia;

// The roster and the VIP role - who's in the room, who leads it - with nothing at all
// to do with sockets or with what happens once the game starts.
public class Lobby
{
    public readonly struct Member(string id, string name, bool connected, int seat)
    {
        public readonly string Id = id;
        public readonly string Name = name;
        public readonly bool Connected = connected;

        /// Their place in the column.
        public readonly int Seat = seat;
    }

    private readonly List<Member> members = [];

    public IReadOnlyList<Member> Members => members;

    public string? Vip { get; private set; }

    public void Join(string id, string name)
    {
        members.Add(new Member(id, name, true, FreeSeat()));
        PickVip();
    }

    /// <summary>
    /// Throws for an id not in the room.
    /// </summary>
    public int SeatOf(string id) => members.First(m => m.Id == id).Seat;

    // Seats free up when a member leaves, and nobody shifts down to close a gap, so a joiner
    // takes the lowest free seat.
    private int FreeSeat()
    {
        // With seats 0, 1 and 3 taken, a joiner gets seat 2.
        var seat = 0;
        while (members.Any(m => m.Seat == seat)) seat++;
        return seat;
    }

    /// Keeps their place and seat in the room.
    public void Disconnect(string id) => SetConnected(id, false);

    public void Reconnect(string id) => SetConnected(id, true);

    public void Remove(string id)
    {
        members.RemoveAll(m => m.Id == id);
        // With no connected member left, Vip stays null rather than naming someone gone.
        if (Vip == id) Vip = null;
        PickVip();
    }

    /// What's holding the game back, for the VIP to see - null if nothing is.
    public string? StartBlockedBy(int minPlayers)
    {
        // Disconnected members count toward the minimum.
        if (members.Count < minPlayers) return $"Waiting for at least {minPlayers} players";

        // A community-sized room starts without waiting for everyone to be connected.
        if (RoomMode.IsCommunity(members.Count)) return null;

        return members.All(m => m.Connected) ? null : "Waiting for everyone to reconnect";
    }

    private void SetConnected(string id, bool connected)
    {
        var index = members.FindIndex(m => m.Id == id);
        if (index < 0) return;
        // Member is immutable, so the entry is replaced at its index, keeping join order.
        members[index] = new Member(id, members[index].Name, connected, members[index].Seat);
        PickVip();
    }

    private void PickVip()
    {
        // A connected VIP keeps the role; otherwise the earliest-joined connected member takes it,
        // and with nobody connected it stays as it was.
        if (members.Any(m => m.Id == Vip && m.Connected)) return;
        var next = members.FindIndex(m => m.Connected);
        if (next >= 0) Vip = members[next].Id;
    }
}
