using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>Where the saved game lives: Application.persistentDataPath.</summary>
public static class SavedGame
{
    private static string FilePath => Path.Combine(Application.persistentDataPath, "saved-game.json");

    public static void Save(GameSnapshot snapshot) => File.WriteAllText(FilePath, snapshot.ToJson());

    /// <summary>The saved game, or null when there is none or it is too old to resume.</summary>
    public static GameSnapshot LoadFresh()
    {
        // No file means no saved game.
        if (!File.Exists(FilePath)) return null;
        try
        {
            GameSnapshot snapshot = GameSnapshot.FromJson(File.ReadAllText(FilePath));
            // An expired save returns null but the file stays; callers delete it.
            return snapshot.IsFresh(System.DateTimeOffset.UtcNow) ? snapshot : null;
        }
        catch (JsonException e)
        {
            Debug.LogWarning($"[SavedGame] Unreadable saved game, ignored: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// File.Delete does nothing for a missing file, so callers delete unconditionally.
    /// </summary>
    public static void Delete() => File.Delete(FilePath);
}
