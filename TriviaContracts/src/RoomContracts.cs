using System;

namespace Trivia.Contracts;

/// <summary>Returned by create_room.</summary>
public record CreateRoomResult(string RoomCode, string HostToken);

/// <summary>Returned by join_room.</summary>
public record JoinRoomResult(string PlayerId, string SessionToken, DateTimeOffset ExpiresAt);

/// <summary>
/// The wire version of this build. The version must be the
/// same on both sides, or a new release would be refused by an
/// already open browser page and it would stay on stale code
/// until someone reloaded it.
/// </summary>
public static class Protocol
{
    /// <summary>
    /// Keep this different from Unversioned. A page that sends no parameter counts as version 1,
    /// and it is refused only because 1 is not equal to this value.
    /// </summary>
    public const int Version = 3;
    /// <summary>
    /// Renaming this key makes every open page look unversioned, so all of them would be refused.
    /// </summary>
    public const string QueryKey = "v";

    /// <summary>No version parameter at all. A page that has been
    /// open in a tab since before this check existed connects
    /// this way, so it is refused.</summary>
    public const int Unversioned = 1;

    public const string OutdatedRefusal =
        "This version of Quiz Kaboom is out of date.";
}

/// <summary>
/// Returned by rejoin_room. The token is unchanged, so the
/// browser keeps it and uses it at the next start.
/// </summary>
public record RejoinResult(
    string PlayerId,
    string Name,
    DateTimeOffset ExpiresAt);

/// <summary>
/// Identifies a player on the host's tablet. The token is never
/// reachable from this, so the host's screen cannot impersonate
/// a player or reveal the credential in a photograph.
/// </summary>
public record PlayerInfo(string PlayerId, string Name);
