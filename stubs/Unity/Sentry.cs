// Stand-in for Sentry's Unity SDK: not the SDK, just enough for the TV console's scripts to run. It hands on to the
// Sentry package for .NET, and what Debug.LogError and Debug.LogException log is sent once it is initialised.
using System;
using UnityEngine;

namespace Sentry.Unity
{
    public class SentryUnityOptions : SentryOptions { }

    public static class SentrySdk
    {
        static IDisposable running;

        public static bool IsEnabled => global::Sentry.SentrySdk.IsEnabled;

        public static void Init(Action<SentryUnityOptions> configure)
        {
            var options = new SentryUnityOptions();
            configure?.Invoke(options);
            Close();
            running = global::Sentry.SentrySdk.Init(options);
            Debug.Logged += Capture;
            Application.quitting += Flush;
        }

        public static void SetTag(string key, string value) => global::Sentry.SentrySdk.ConfigureScope(scope => scope.SetTag(key, value));
        public static void UnsetTag(string key) => global::Sentry.SentrySdk.ConfigureScope(scope => scope.UnsetTag(key));

        /// <summary>Errors and exceptions are events, sent at once; the rest are breadcrumbs leading up to them.</summary>
        static void Capture(LogType type, string message, Exception exception)
        {
            switch (type)
            {
                case LogType.Exception when exception != null:
                    global::Sentry.SentrySdk.CaptureException(exception);
                    break;
                case LogType.Error or LogType.Exception or LogType.Assert:
                    global::Sentry.SentrySdk.CaptureMessage(message, SentryLevel.Error);
                    break;
                default:
                    global::Sentry.SentrySdk.AddBreadcrumb(message, level: type == LogType.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Info);
                    return;
            }
            _ = global::Sentry.SentrySdk.FlushAsync(TimeSpan.FromSeconds(2));
        }

        static void Flush() => global::Sentry.SentrySdk.Flush(TimeSpan.FromSeconds(2));

        /// <summary>For the player's Unload: what was captured is flushed, and a later Init starts afresh.</summary>
        internal static void Close()
        {
            if (running == null) return;
            Debug.Logged -= Capture;
            Application.quitting -= Flush;
            running.Dispose();
            running = null;
        }
    }
}
