using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Sends this build's errors to Sentry, under the release title named in
/// StreamingAssets.
///
/// Started before the first scene loads. Does nothing if there is no DSN
/// to send to.
/// </summary>
public static class ErrorReporting
{
    /// <summary>A file in StreamingAssets holding this build's release title.</summary>
    public const string ReleaseFile = "release.txt";

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Start()
    {
        ServerSettings server = SettingsFiles.Server;
        // Returns early if Sentry is already running, so a second call never starts it twice.
        if (string.IsNullOrWhiteSpace(server.SentryDsn) || Sentry.Unity.SentrySdk.IsEnabled)
            return;
        Sentry.Unity.SentrySdk.Init(options =>
        {
            options.Dsn = server.SentryDsn;
            options.Environment = server.SentryEnvironment;
            options.Release = Release();
            // Nothing person-shaped goes out: not IPs, not device names.
            options.SendDefaultPii = false;
            options.IsEnvironmentUser = false;
            options.SetBeforeSend((sentryEvent, hint) =>
            {
                sentryEvent.Contexts.Device.Name = null;
                return sentryEvent;
            });
        });
        Debug.Log("[Sentry] reporting errors to " + server.SentryEnvironment + " as " + Release());
        // -sentry-test sends a deliberate failure once, to check a build's
        // reporting without playing it out.
        if (Array.IndexOf(Environment.GetCommandLineArgs(), "-sentry-test") >= 0)
            Debug.LogException(new InvalidOperationException("Sentry test error (TG-81)"));
    }

    /// <summary>Marks later events with a room's code, so a report says which
    /// room it came from. A null code removes the mark.</summary>
    public static void SetRoom(string roomCode)
    {
        // A null code clears the tag. An empty string still sets an empty tag.
        if (roomCode == null)
            Sentry.Unity.SentrySdk.UnsetTag("RoomCode");
        else
            Sentry.Unity.SentrySdk.SetTag("RoomCode", roomCode);
    }

    static string Release()
    {
        string path = Path.Combine(Application.streamingAssetsPath, ReleaseFile);
        // Without the file, as in the editor, the release is "editor". Trimming drops a trailing
        // newline from the file.
        return File.Exists(path) ? File.ReadAllText(path).Trim() : "editor";
    }
}
