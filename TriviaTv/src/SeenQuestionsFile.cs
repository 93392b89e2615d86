using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>Where the seen-questions list lives: one local file beside the options.</summary>
public static class SeenQuestionsFile
{
    /// <summary>Application.persistentDataPath is Android's own external Android/data/&lt;bundle id&gt;/files folder on the phone.</summary>
    private static string FilePath => Path.Combine(Application.persistentDataPath, "seen-questions.json");

    /// <summary>The list as saved; an empty one when the file is missing or unreadable.</summary>
    public static SeenQuestions Load()
    {
        // A missing file starts an empty list.
        if (!File.Exists(FilePath)) return new SeenQuestions();
        try
        {
            return SeenQuestions.FromJson(File.ReadAllText(FilePath));
        }
        catch (JsonException e)
        {
            Debug.LogWarning($"[SeenQuestions] Unreadable list, starting a new one: {e.Message}");
            // The unreadable file stays until the next Save overwrites it.
            return new SeenQuestions();
        }
    }

    /// <summary>
    /// Rewrites the whole file each time.
    /// </summary>
    public static void Save(SeenQuestions seen) => File.WriteAllText(FilePath, seen.ToJson());
}
