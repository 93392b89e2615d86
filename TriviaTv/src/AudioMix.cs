using UnityEngine;

/// <summary>
/// What the person watching chose to hear, remembered between sittings.
/// </summary>
public static class AudioMix
{
    /// <summary>
    /// Renaming a key loses what players stored under it, and the level falls back to its default
    /// of 1.
    /// </summary>
    const string MusicKey = "MusicVolume";
    const string EffectsKey = "EffectsVolume";
    const string VoiceKey = "VoiceVolume";
    const string OldMuteSpeechKey = "MuteSpeech";

    /// <summary>How much music there is. A level, 0 to 1.</summary>
    public static float Music
    {
        get => PlayerPrefs.GetFloat(MusicKey, 1f);
        set => PlayerPrefs.SetFloat(MusicKey, value);
    }

    /// <summary>How much of the rest of the sound there is. A level, 0 to 1.</summary>
    public static float Effects
    {
        get => PlayerPrefs.GetFloat(EffectsKey, 1f);
        set => PlayerPrefs.SetFloat(EffectsKey, value);
    }

    /// <summary>How much of the voice there is. A level, 0 to 1. Until it is
    /// set, an old mute-speech setting turns it all the way down.</summary>
    public static float Voice
    {
        // The old mute is read only while no voice level is stored. Once Voice is set, the stored
        // level wins whatever the old key holds.
        get => PlayerPrefs.GetFloat(VoiceKey, PlayerPrefs.GetInt(OldMuteSpeechKey, 0) == 1 ? 0f : 1f);
        set => PlayerPrefs.SetFloat(VoiceKey, value);
    }

    /// <summary>No speech at all: the voice level taken all the way down.</summary>
    public static bool VoiceOff => Voice <= 0f;
}
