using System.IO;
using UnityEngine;

/// <summary>
/// The game's settings files, read once from StreamingAssets: scoring.json, gameoptions.json, server.json
/// and, if it is there, edition.json. Read here rather than built in by the Addressables build, because
/// they stay editable next to the .exe for anyone's use.
///
/// A missing or unreadable file is not a soft failure: the game then runs a rule nobody asked for, which
/// is the same as deciding to.
/// </summary>
public static class SettingsFiles
{
    private static ScoringSettings scoring;
    private static GameOptions options;
    private static ServerSettings server;
    private static EditionSettings edition;

    // The Game settings the host set, remembered between runs. They live in PlayerPrefs rather than on
    // the file, so that "Revert to defaults" can put the file's values back (SettingsFiles.RevertGameOptions).
    private const string RoundsKey = "GameRounds";
    private const string QuestionsPerRoundKey = "GameQuestionsPerRound";
    private const string TimeToAnswerKey = "GameTimeToAnswer";
    private const string FinalQuestionKey = "GameFinalQuestion";

    /// <summary>
    /// edition alone is checked because Load sets it last of the four, so a file that fails to read
    /// is read again on the next access, and Forget clears them together.
    /// </summary>
    public static ScoringSettings Scoring { get { Load(); return scoring; } }
    public static GameOptions Options { get { Load(); return options; } }
    public static ServerSettings Server { get { Load(); return server; } }
    public static EditionSettings Edition { get { Load(); return edition; } }

    /// <summary>
    /// Static fields survive a scene load, so without this a second run in the same editor session would
    /// keep the first run's settings. Runs before the first scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Forget()
    {
        scoring = null;
        options = null;
        server = null;
        edition = null;
    }

    private static void Load()
    {
        if (edition != null)
        {
            return;
        }

        scoring = GameSettings.Parse<ScoringSettings>(Read("scoring.json"));
        options = GameSettings.Parse<GameOptions>(Read("gameoptions.json"));
        // This runs before any caller can read options, so nothing ever sees the file's values in
        // place of the saved ones.
        ApplySaved(options);   // what the host set last time overrides the file
        server = GameSettings.Parse<ServerSettings>(Read("server.json"));

        // No edition file means the regular game.
        var editionText = EditionText();
        edition = editionText != null ? GameSettings.Parse<EditionSettings>(editionText) : EditionSettings.Regular;

        Debug.Log($"[Settings] scoring: correct {scoring.CorrectAnswer}, speed bonus {scoring.SpeedBonus}, multipliers [{string.Join(", ", scoring.RoundMultipliers)}]; "
                  + $"game: {options.NumberOfRounds} rounds × {options.QuestionsPerRound} questions, {options.TimeToAnswer} s to answer, Final {(options.FinalQuestion ? "on" : "off")}, max {options.MaxPlayers} players; "
                  + $"server: {server.HubUrl}, join: {(string.IsNullOrWhiteSpace(server.JoinUrl) ? "this PC" : server.JoinUrl)}; edition: {edition}");

        var problem = GameSettings.Problem(scoring, options);
        if (problem != null)
        {
            Debug.LogError($"[Settings] {problem}");
        }

        if (!edition.IsRegular)
        {
            var editionProblem = edition.Problem();
            if (editionProblem != null)
            {
                Debug.LogError($"[Settings] {editionProblem}");
            }
        }
    }

    /// <summary>
    /// Saves the host's Game settings, so they are back next time the game starts.
    /// </summary>
    public static void SaveGameOptions()
    {
        PlayerPrefs.SetInt(RoundsKey, Options.NumberOfRounds);
        PlayerPrefs.SetInt(QuestionsPerRoundKey, Options.QuestionsPerRound);
        // Only whole seconds are kept: a TimeToAnswer of 12.5 is saved, and comes back, as 12.
        PlayerPrefs.SetInt(TimeToAnswerKey, (int)Options.TimeToAnswer);
        PlayerPrefs.SetInt(FinalQuestionKey, Options.FinalQuestion ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Puts the Game settings back to the values in gameoptions.json, and forgets what the host had set.
    /// </summary>
    public static void RevertGameOptions()
    {
        // With the keys gone, ApplySaved on the next start has nothing to read and keeps the
        // file's values.
        foreach (var key in new[] { RoundsKey, QuestionsPerRoundKey, TimeToAnswerKey, FinalQuestionKey })
        {
            PlayerPrefs.DeleteKey(key);
        }

        PlayerPrefs.Save();

        var file = GameSettings.Parse<GameOptions>(Read("gameoptions.json"));
        // Fit is applied here as it is in ApplySaved, so a revert gets the same limits a fresh
        // start would.
        GameOptionLimits.Fit(file);

        // Copied field by field into the cached object rather than replacing it, so holders of
        // Options see the change. Fields not listed, such as MaxPlayers, keep their loaded values.
        Options.NumberOfRounds = file.NumberOfRounds;
        Options.QuestionsPerRound = file.QuestionsPerRound;
        Options.TimeToAnswer = file.TimeToAnswer;
        Options.FinalQuestion = file.FinalQuestion;
    }

    private static void ApplySaved(GameOptions o)
    {
        // Each default is the file's own value, so a setting that was never saved keeps what the
        // file says.
        o.NumberOfRounds = PlayerPrefs.GetInt(RoundsKey, o.NumberOfRounds);
        o.QuestionsPerRound = PlayerPrefs.GetInt(QuestionsPerRoundKey, o.QuestionsPerRound);
        o.TimeToAnswer = PlayerPrefs.HasKey(TimeToAnswerKey) ? PlayerPrefs.GetInt(TimeToAnswerKey) : o.TimeToAnswer;
        // Stored as 1 or 0 by SaveGameOptions. Any other stored number reads as off.
        o.FinalQuestion = PlayerPrefs.GetInt(FinalQuestionKey, o.FinalQuestion ? 1 : 0) == 1;

        // The saved player-count range might not fit this file: fix it up to what the server accepts.
        GameOptionLimits.Fit(o);
    }

    /// <summary>
    /// Only edition.json may be absent. Null here makes Load use EditionSettings.Regular.
    /// </summary>
    private static string EditionText() => File.Exists(PathOf("edition.json")) ? Read("edition.json") : null;

    /// <summary>
    /// Throws for a missing file. The other three files are read without a check, so they must
    /// exist.
    /// </summary>
    private static string Read(string file) => File.ReadAllText(PathOf(file));

    private static string PathOf(string file) => Path.Combine(Application.streamingAssetsPath, file);
}
