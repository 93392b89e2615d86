using System.Collections.Generic;
using System.Linq;
using Trivia.Contracts;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The host's spoken copies of the round's questions, downloaded from the server before play begins.
///
/// Downloaded whole rather than streamed, so playback doesn't wait on the network while the phone timer is
/// running. One round is a few clips of a couple of hundred KB each; that's not worth streaming for.
///
/// Empty on a server that has no text-to-speech: For() then returns null for everything, and Say() falls
/// back to the subtitle.
/// </summary>
public class SpeechClips
{
    private readonly Dictionary<string, AudioClip> clips = new();

    public async Awaitable LoadAsync(IEnumerable<TriviaQuestion> questions)
    {
        // Destroys the previous round's clips, so any clip handed out earlier by For() is gone
        // once this starts.
        Clear();

        // Every request is created and sent before the first await, so the downloads run side by
        // side. Awaiting in list order only sets the order in which clips are kept.
        var downloads = questions.Where(q => q != null).Select(q => (q.Id, request: UnityWebRequestMultimedia.GetAudioClip(SettingsFiles.Server.SpeechUrl(q.Id), AudioType.MPEG))).ToList();
        var operations = downloads.Select(r => r.request.SendWebRequest()).ToList();

        for (int i = 0; i < downloads.Count; i++)
        {
            var (id, request) = downloads[i];
            await operations[i];

            if (request.result == UnityWebRequest.Result.Success)
            {
                await Keep(id, DownloadHandlerAudioClip.GetContent(request));
            }
            else
            {
                // A failed id is left out of clips, so For() returns null for it.
                Debug.LogWarning($"No spoken clip for {id}: {request.error}");
            }

            request.Dispose();
        }
    }

    /// <summary>
    /// Waits until the clip's samples are decoded, then keeps it. Playing one that isn't loaded yet is just
    /// silence, which is all a caller would see.
    /// </summary>
    private async Awaitable Keep(string id, AudioClip clip)
    {
        clip.LoadAudioData();
        // The loop ends on Loaded or on Failed; the check below tells them apart.
        while (clip.loadState is AudioDataLoadState.Unloaded or AudioDataLoadState.Loading)
        {
            await Awaitable.NextFrameAsync();
        }

        if (clip.loadState == AudioDataLoadState.Loaded)
        {
            clips[id] = clip;
        }
        else
        {
            Debug.LogWarning($"No spoken clip for {id}: it couldn't be decoded");
        }
    }

    /// <summary>
    /// The question must not be null. An id with no kept clip gives null.
    /// </summary>
    public AudioClip For(TriviaQuestion question) => clips.GetValueOrDefault(question.Id);

    private void Clear()
    {
        foreach (var clip in clips.Values)
        {
            Object.Destroy(clip);
        }
        clips.Clear();
    }
}
