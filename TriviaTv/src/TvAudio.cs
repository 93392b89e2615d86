using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

/// TV audio playback and speech.
public class TvAudio : MonoBehaviour
{
    /// <summary>
    /// Below five seconds left, Tick switches to the hurry tick: slot 10 and under.
    /// </summary>
    const float HurrySeconds = 5;
    const float CrossfadeSeconds = 1;
    const float SpeechDip = 0.5f;

    [Header("Mix"), Range(0, 1)]
    [SerializeField] float lobbyVolume = 0.6f;
    [Range(0, 1)]
    [SerializeField] float inGameVolume = 0.3f;
    [Range(0, 1)]
    [SerializeField] float finalVolume = 0.6f;
    [Range(0, 1)]
    [SerializeField] float gameOverVolume = 0.6f;
    [Range(0, 1)]
    [SerializeField] float effectsVolume = 1;
    [Range(0, 1)]
    [SerializeField] float quietEffectsVolume = 0.5f;

    [Header("Menu and lobby effects")]
    [SerializeField] AudioClip click, playerJoin;

    /// <summary>
    /// Two looping sources crossfade: music[current] fades up while the other fades out and stops.
    /// </summary>
    AudioSource[] music;
    AudioSource effects, voice;

    // Lobby music asked for before it loaded plays once it has.
    AudioClip lobbyMusic;
    bool lobbyWanted;

    // The lobby track's optional intro, and the loop source that waits for it.
    AudioClip lobbyIntro;
    AudioSource loopAfterIntro;

    // The intro waits until the page's sound is running.
    bool introWaiting;

    // Loaded after the lobby music; WaitForGameSounds waits on this.
    GameSounds game;

    // Plays the current track's intro, on its own source so the intro and loop
    // fade as one; introOwner is this.music's index while one is loaded.
    AudioSource intro;
    int introOwner;

    [SerializeField] Subtitles subtitles;

    /// <summary>
    /// Always 0 or 1, so 1 - current is the source fading out.
    /// </summary>
    int current;
    float currentTarget;
    readonly Queue<(AudioClip clip, string subtitle)> waiting = new();

    void Awake()
    {
        music = new[] { NewSource(loop: true), NewSource(loop: true) };
        intro = NewSource(loop: false);
        effects = NewSource(loop: false);
        voice = NewSource(loop: false);
        LoadSounds();
    }

    public bool GameSoundsReady => game != null;

    async void LoadSounds()
    {
        // The lobby track loads first so the lobby can play before the larger game set arrives;
        // clips are decoded before being stored, so a non-null lobbyMusic is ready to play.
        var lobby = await Addressables.LoadAssetAsync<LobbyMusic>(await LobbyMusicAddress()).ToAwaitable(this);
        await Decode(lobby.loop);
        if (lobby.intro != null) await Decode(lobby.intro);
        lobbyMusic = lobby.loop;
        lobbyIntro = lobby.intro;

        HostPage.Ready();
        // Start may have asked for the lobby before it loaded; lobbyWanted is cleared if another
        // track was asked for since.
        if (lobbyWanted) PlayLobbyMusic();

        var sounds = await Addressables.LoadAssetAsync<GameSounds>("GameSounds").ToAwaitable(this);
        game = sounds;
    }

    /// Loads the clip's audio data and waits until it is ready.
    static async Awaitable Decode(AudioClip clip)
    {
        clip.LoadAudioData();
        // Unloaded counts as not ready too, so the wait cannot end before loading begins; Failed
        // ends it.
        while (clip.loadState == AudioDataLoadState.Loading
               || clip.loadState == AudioDataLoadState.Unloaded)
            await Awaitable.NextFrameAsync();
    }

    /// The edition's own lobby music if it has one, else the regular one.
    async Awaitable<string> LobbyMusicAddress()
    {
        var edition = SettingsFiles.Edition;
        if (edition.IsRegular) return "LobbyMusic/regular";
        var address = $"LobbyMusic/{edition.Id}";
        var locations = await Addressables.LoadResourceLocationsAsync(address, typeof(LobbyMusic)).ToAwaitable(this);
        // Only an edition with its own track uses its address; any other falls back to the regular
        // one.
        return locations.Count > 0 ? address : "LobbyMusic/regular";
    }

    /// Waits until the game's sounds have loaded.
    public async Awaitable WaitForGameSounds()
    {
        while (!GameSoundsReady) await Awaitable.NextFrameAsync();
    }

    void Start()
    {
        PlayLobbyMusic();

        foreach (var button in FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            button.onClick.AddListener(PlayClick);
        foreach (var toggle in FindObjectsByType<Toggle>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            toggle.onValueChanged.AddListener(_ => PlayClick());
    }

    AudioSource NewSource(bool loop)
    {
        var source = gameObject.AddComponent<AudioSource>();
        source.loop = loop;
        source.playOnAwake = false;
        return source;
    }

    void Update()
    {
        // Unscaled, so a paused timeScale doesn't stall fades. At one second per crossfade, a
        // track at 0.6 fades out in 0.6 s.
        var step = Time.unscaledDeltaTime / CrossfadeSeconds;
        var now = music[current];
        var then = music[1 - current];
        // Speech, playing or queued, halves the music: lobby 0.6 dips to 0.3.
        var want = (voice.isPlaying || waiting.Count > 0) ? currentTarget * SpeechDip : currentTarget;
        now.volume = Mathf.MoveTowards(now.volume, want * AudioMix.Music, step);
        then.volume = Mathf.MoveTowards(then.volume, 0, step);
        if (then.isPlaying && then.volume == 0) then.Stop();

        // The intro follows its owner's volume so intro and loop fade as one.
        intro.volume = music[introOwner].volume;
        if (introWaiting && HostPage.SoundRunning)
        {
            intro.Play();
            introWaiting = false;
        }
        if (loopAfterIntro != null && !introWaiting && !intro.isPlaying)
        {
            loopAfterIntro.Play();
            loopAfterIntro = null;
        }
        // Once a crossfade has silenced the intro's owner, the intro stops with it.
        if (intro.isPlaying && introOwner != current && music[introOwner].volume == 0)
            intro.Stop();

        // Set every frame so a mix change reaches a line already playing.
        voice.volume = AudioMix.Voice;
        // Polled every frame so the next queued line starts when one ends.
        PlayNext();
    }

    public void PlayLobbyMusic()
    {
        lobbyWanted = true;
        if (lobbyMusic != null) PlayMusic(lobbyMusic, lobbyVolume);
    }

    /// <summary>
    /// game is null until GameSoundsReady, so these throw if called earlier.
    /// </summary>
    public void PlayInGameMusic() => PlayMusic(game.inGameMusic, inGameVolume);
    public void PlayFinalMusic() => PlayMusic(game.finalMusic, finalVolume);
    public void PlayGameOverMusic() => PlayMusic(game.gameOverMusic, gameOverVolume);

    void PlayMusic(AudioClip clip, float volume)
    {
        lobbyWanted = clip == lobbyMusic;
        // Set even when the track is unchanged, so a new volume for it still applies.
        currentTarget = volume;
        if (music[current].clip == clip && (music[current].isPlaying
            || loopAfterIntro == music[current]))
            return;
        loopAfterIntro = null;
        introWaiting = false;
        // Takes over the other source; if it was still fading a track out, that track cuts off.
        current = 1 - current;
        music[current].clip = clip;
        music[current].volume = 0;
        if (clip == lobbyMusic && lobbyIntro != null) PlayAfterIntro(music[current]);
        else music[current].Play();
    }

    /// Starts the intro and then loops, each on its own source, scheduled
    /// sample-exact so the tail falls on the first sample of the loop.
    void PlayAfterIntro(AudioSource loop)
    {
        intro.clip = lobbyIntro;
        introOwner = current;
        // A 0.1 s lead keeps both start times in the future when they are scheduled.
        var start = AudioSettings.dspTime + 0.1;
        intro.PlayScheduled(start);
        // The loop starts after the intro's length: 441000 samples at 44100 Hz is 10 s. The cast
        // keeps the division from truncating.
        loop.PlayScheduled(start + (double)lobbyIntro.samples / lobbyIntro.frequency);
    }

    /// <summary>
    /// A negative volume means effectsVolume.
    /// </summary>
    void Effect(AudioClip clip, float volume = -1) =>
        effects.PlayOneShot(clip, (volume < 0 ? effectsVolume : volume) * AudioMix.Effects);

    /// Plays the clip unless it played within the last BusySoundGapSeconds, so
    /// a burst of the same cue sounds once.
    void BusyEffect(AudioClip clip, float volume)
    {
        // A dropped call doesn't reset the time: with calls every 0.1 s, plays land at 0, 0.2, 0.4
        // s.
        if (lastPlayed.TryGetValue(clip, out var when) && Time.unscaledTime - when < BusySoundGapSeconds)
            return;
        lastPlayed[clip] = Time.unscaledTime;
        Effect(clip, volume);
    }

    const float BusySoundGapSeconds = 0.12f;
    /// <summary>
    /// -1 until StartTicking sets the starting slot.
    /// </summary>
    int lastTickSlot = -1;
    readonly Dictionary<AudioClip, float> lastPlayed = new();

    public void StartTicking(float secondsToAnswer) =>
        // Half-second slots, rounded up like the countdown.
        lastTickSlot = Mathf.CeilToInt(secondsToAnswer * 2);

    /// Ticks as secondsLeft passes, twice a second over the last few: the hurry
    /// run.
    public void Tick(float secondsLeft)
    {
        // 4.3 s left falls in slot 9; negatives clamp to slot 0, which never ticks.
        var slot = Mathf.CeilToInt(Mathf.Max(0, secondsLeft) * 2);
        // One tick per slot however many frames land in it; slots skipped by a long frame don't
        // tick late.
        if (slot == lastTickSlot || slot == 0) return;
        lastTickSlot = slot;
        // Earlier only even slots tick, so once a second.
        if (slot <= HurrySeconds * 2) Effect(game.hurryTick);
        else if (slot % 2 == 0) Effect(game.tick);
    }

    public void PlayClick() => Effect(click, quietEffectsVolume);

    /// One sound for a burst of joins.
    public void PlayPlayerJoin() => BusyEffect(playerJoin, effectsVolume);
    public void PlayGameStart() => Effect(game.gameStartFanfare);
    public void PlayRoundIntro() => Effect(game.roundIntroJingle);
    public void PlayWhoosh() => Effect(game.whoosh, quietEffectsVolume);

    /// One sound for a burst of answers.
    public void PlayAnswerIn() => BusyEffect(game.answerIn, quietEffectsVolume);
    public void PlayAllIn() => Effect(game.allIn);
    public void PlayTimesUp() => Effect(game.timesUp);

    /// The reveal's chime, then the crowd: an aww if nobody was right, applause
    /// if at least half were.
    public void PlayReveal(int players, int right)
    {
        Effect(game.revealCorrect);
        // With no players, 0 * 2 >= 0 would otherwise applaud.
        if (players == 0) return;
        if (right == 0) Effect(game.crowdAww, quietEffectsVolume);
        else if (right * 2 >= players) Effect(game.crowdApplause, quietEffectsVolume);
    }

    /// The cheer when the standings' first place changes hands.
    public void PlayLeaderChange() => Effect(game.crowdOoh, quietEffectsVolume);

    /// Rolls the timpani; returns the roll's length.
    public float PlayFinalIntro()
    {
        Effect(game.finalTimpani);
        return game.finalTimpani.length;
    }

    /// One sound for a burst of wagers.
    public void PlayWager() => BusyEffect(game.wager, effectsVolume);

    /// The winner's fanfare with a cheer under it.
    public void PlayWinner()
    {
        Effect(game.winnerTada);
        Effect(game.winnerCheer, quietEffectsVolume);
    }

    /// Stops any speech and says the clip; a null clip stays silent.
    public void Speak(AudioClip clip)
    {
        StopSpeaking();
        Say(clip);
    }

    public void Say(AudioClip clip) => Say(clip, null);

    /// Says a named host line with its subtitle; with the voice off, shows the
    /// subtitle only.
    public void SayHost(string line)
    {
        if (line == null) return;
        var clip = Resources.Load<AudioClip>("Host/" + line);
        // The clip must exist even with the voice off, since its length times the subtitle.
        if (AudioMix.VoiceOff) subtitles.Show(HostLines.Text(line), clip.length);
        else Say(clip, HostLines.Text(line));
    }

    /// Queues the clip; a null clip, or the voice being off, says nothing.
    void Say(AudioClip clip, string subtitle)
    {
        if (clip == null || AudioMix.VoiceOff) return;
        waiting.Enqueue((clip, subtitle));
        PlayNext();
    }

    public void StopSpeaking()
    {
        // Clearing the queue keeps queued lines from following the stopped one.
        waiting.Clear();
        voice.Stop();
        subtitles.Hide();
    }

    /// <summary>
    /// 2 s into a 5 s clip with a 4 s clip queued gives 7 s.
    /// </summary>
    public float SpeechSecondsLeft =>
        (voice.isPlaying ? voice.clip.length - voice.time : 0) + waiting.Sum(w => w.clip.length);

    void PlayNext()
    {
        if (voice.isPlaying || waiting.Count == 0) return;
        var (clip, subtitle) = waiting.Dequeue();
        voice.clip = clip;
        voice.Play();
        if (subtitle != null) subtitles.Show(subtitle, clip.length);
        else subtitles.Hide();
    }

    /// <summary>
    /// round counts from 1; rounds past the array say nothing, and round 0 or less throws.
    /// </summary>
    public void SpeakRoundIntro(int round) => Say(round <= game.roundIntroSpeech.Length
        ? game.roundIntroSpeech[round - 1] : null);

    public void SpeakFinalIntro() => Say(game.finalQuestionSpeech);
    public void SpeakWagers() => Say(game.wagersSpeech);

    public void SpeakWinners(int winners) => Say(winners switch
    {
        0 => null,
        1 => game.winnerSpeech,
        _ => game.winnersSpeech,
    });
}
