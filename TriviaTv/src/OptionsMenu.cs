/*
 * Keeps two kinds of options in step with their controls: the host's game structure, held in
 * SettingsFiles.Options and saved through SettingsFiles on each change, and per-device settings,
 * written to PlayerPrefs or AudioMix. Awake fixes the slider ranges and loads the stored values
 * with the no-notify setters. OnEnable wires the listeners afterwards, so loading never counts as
 * a change. Each handler turns a slider step into the stored unit and back into its label. Opening
 * and closing swap this panel with the main menu and move the selection, and closing flushes
 * PlayerPrefs to disk.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Options panel: the round structure (per game, per host, adjustable
/// until play starts) and the local settings (one per device).
/// </summary>
public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Holds the master volume as a fraction from 0 to 1, not a slider step, so a change to the
    /// sound slider's maximum does not change what is stored.
    /// </summary>
    private const string VolumeKey = "MasterVolume";      // saved settings — clearing them loses it
    private const string FilterKey = "ProfanityFilter";

    [SerializeField] private GameObject menuPanel;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private Button optionsButton;
    [SerializeField] private Button backButton;

    [Header("Game options")]
    [SerializeField] private Slider questionsSlider;     // 2–8
    [SerializeField] private TMP_Text questionsValueText;
    [SerializeField] private Slider roundsSlider;        // 1–3
    [SerializeField] private TMP_Text roundsValueText;
    [SerializeField] private Slider timeSlider;          // 1–9, five seconds each: 5–45 s
    [SerializeField] private TMP_Text timeValueText;
    [SerializeField] private Toggle finalToggle;         // the closing Final Question
    [SerializeField] private Button revertButton;

    [Header("Settings")]
    [SerializeField] private Slider soundSlider;
    [SerializeField] private TMP_Text soundValueText;
    [SerializeField] private Toggle filterToggle;
    [SerializeField] private Slider musicSlider;          // 0–20 steps of five percent: the source
    [SerializeField] private TMP_Text musicValueText;      // levels
    [SerializeField] private Slider effectsSlider;
    [SerializeField] private TMP_Text effectsValueText;
    [SerializeField] private Slider voiceSlider;
    [SerializeField] private TMP_Text voiceValueText;

    /// <summary>Devices that never set it filter by default.</summary>
    public static bool FilterProfanity => PlayerPrefs.GetInt(FilterKey, 1) == 1;

    /// <summary>
    /// Ranges are set before any value, because a slider clamps a value to its current range.
    /// </summary>
    private void Awake()
    {
        SetRange(questionsSlider, GameOptionLimits.MinQuestionsPerRound, GameOptionLimits.MaxQuestionsPerRound);
        SetRange(roundsSlider, GameOptionLimits.MinRounds, GameOptionLimits.MaxRounds);
        SetRange(timeSlider, 1, 9);
        ShowGameOptions();
        // The sound slider's range comes from the scene, so the stored fraction snaps to its
        // steps: with a maximum of 10, a stored 0.73 shows as step 7, and ApplyVolume then plays
        // at 0.7.
        soundSlider.SetValueWithoutNotify(Mathf.Round(PlayerPrefs.GetFloat(VolumeKey, 1) * soundSlider.maxValue));
        ApplyVolume();
        filterToggle.SetIsOnWithoutNotify(FilterProfanity);
        ShowMix(musicSlider, musicValueText, AudioMix.Music);
        ShowMix(effectsSlider, effectsValueText, AudioMix.Effects);
        ShowMix(voiceSlider, voiceValueText, AudioMix.Voice);
    }

    /// <summary>Music, Effects, Voice: each slider shows its source volume in twenty steps.</summary>
    private static void ShowMix(Slider slider, TMP_Text valueText, float volume)
    {
        // Twenty steps make each step five percent: a volume of 0.35 lands on step 7 and reads
        // 35%.
        SetRange(slider, 0, 20);
        slider.SetValueWithoutNotify(Mathf.Round(volume * slider.maxValue));
        valueText.text = Percent(volume);
    }

    /// <summary>The slider's defaults in the editor survive nothing; clamping lives here, in one place.</summary>
    private static void SetRange(Slider slider, int min, int max)
    {
        slider.wholeNumbers = true;
        slider.minValue = min;
        slider.maxValue = max;
    }

    /// <summary>
    /// Listeners are added here, after Awake has loaded the stored values, and removed in
    /// OnDisable, so re-enabling the panel does not add each one twice.
    /// </summary>
    private void OnEnable()
    {
        optionsButton.onClick.AddListener(Open);
        backButton.onClick.AddListener(Back);
        questionsSlider.onValueChanged.AddListener(OnGameOptionChanged);
        roundsSlider.onValueChanged.AddListener(OnGameOptionChanged);
        timeSlider.onValueChanged.AddListener(OnGameOptionChanged);
        finalToggle.onValueChanged.AddListener(OnFinalChanged);
        revertButton.onClick.AddListener(Revert);
        soundSlider.onValueChanged.AddListener(OnSoundChanged);
        filterToggle.onValueChanged.AddListener(OnFilterChanged);
        musicSlider.onValueChanged.AddListener(OnMusicChanged);
        effectsSlider.onValueChanged.AddListener(OnEffectsChanged);
        voiceSlider.onValueChanged.AddListener(OnVoiceChanged);
    }

    private void OnDisable()
    {
        optionsButton.onClick.RemoveListener(Open);
        backButton.onClick.RemoveListener(Back);
        questionsSlider.onValueChanged.RemoveListener(OnGameOptionChanged);
        roundsSlider.onValueChanged.RemoveListener(OnGameOptionChanged);
        timeSlider.onValueChanged.RemoveListener(OnGameOptionChanged);
        finalToggle.onValueChanged.RemoveListener(OnFinalChanged);
        revertButton.onClick.RemoveListener(Revert);
        soundSlider.onValueChanged.RemoveListener(OnSoundChanged);
        filterToggle.onValueChanged.RemoveListener(OnFilterChanged);
        musicSlider.onValueChanged.RemoveListener(OnMusicChanged);
        effectsSlider.onValueChanged.RemoveListener(OnEffectsChanged);
        voiceSlider.onValueChanged.RemoveListener(OnVoiceChanged);
    }

    /// <summary>Shows the stored game options on the controls and beside them.</summary>
    private void ShowGameOptions()
    {
        GameOptions options = SettingsFiles.Options;
        questionsSlider.SetValueWithoutNotify(options.QuestionsPerRound);
        roundsSlider.SetValueWithoutNotify(options.NumberOfRounds);
        // Stored seconds become a slider step by integer division, so a time that is not a
        // multiple of the step rounds down: with a step of 5, a stored 42 s shows as step 8 beside
        // a "42 s" label.
        timeSlider.SetValueWithoutNotify(options.TimeToAnswer / GameOptionLimits.TimeToAnswerStep);
        finalToggle.SetIsOnWithoutNotify(options.FinalQuestion);
        questionsValueText.text = options.QuestionsPerRound.ToString();
        roundsValueText.text = options.NumberOfRounds.ToString();
        timeValueText.text = $"{options.TimeToAnswer} s";
    }

    /// <summary>
    /// Any of the three sliders lands here, and all three are read back, so the stored options
    /// match every slider at once. The redraw afterwards uses SetValueWithoutNotify, so it does not
    /// call this method again.
    /// </summary>
    private void OnGameOptionChanged(float _)
    {
        GameOptions options = SettingsFiles.Options;
        options.QuestionsPerRound = (int)questionsSlider.value;
        options.NumberOfRounds = (int)roundsSlider.value;
        // Step back to seconds: step 3 times a step size of 5 stores 15 s.
        options.TimeToAnswer = (int)timeSlider.value * GameOptionLimits.TimeToAnswerStep;
        SettingsFiles.SaveGameOptions();
        ShowGameOptions();
    }

    /// <summary>
    /// The toggle already shows its own state, so no redraw follows the save.
    /// </summary>
    private void OnFinalChanged(bool on)
    {
        SettingsFiles.Options.FinalQuestion = on;
        SettingsFiles.SaveGameOptions();
    }

    private void Revert()
    {
        // The redraw sets the controls without notifying, so no slider handler runs and saves over
        // the reverted values.
        SettingsFiles.RevertGameOptions();
        ShowGameOptions();
    }

    /// <summary>Kept per device.</summary>
    private void OnFilterChanged(bool on) => PlayerPrefs.SetInt(FilterKey, on ? 1 : 0);

    /// <summary>Each mix takes effect at once and is kept: twenty steps = 1.0 of its source.</summary>
    private void OnMusicChanged(float step) => AudioMix.Music = Mix(musicSlider, musicValueText, step);
    private void OnEffectsChanged(float step) => AudioMix.Effects = Mix(effectsSlider, effectsValueText, step);
    private void OnVoiceChanged(float step) => AudioMix.Voice = Mix(voiceSlider, voiceValueText, step);

    /// <summary>The displayed percentage belongs to the user.</summary>
    private static float Mix(Slider slider, TMP_Text valueText, float step)
    {
        // Step over maximum: step 7 of 20 gives 0.35, shown as 35%.
        float volume = step / slider.maxValue;
        valueText.text = Percent(volume);
        return volume;
    }

    /// <summary>
    /// Rounds to the nearest whole percent: 0.333 reads 33%.
    /// </summary>
    private static string Percent(float volume) => $"{Mathf.RoundToInt(volume * 100)}%";

    private void Open() => Show(options: true);

    private void Back()
    {
        PlayerPrefs.Save();                  // AudioMix's volumes — else lost when the app is killed on Android
        Show(options: false);
    }

    private void Show(bool options)
    {
        menuPanel.SetActive(!options);
        optionsPanel.SetActive(options);
        // Moving the selection lets a gamepad or keyboard keep navigating after the panel swap.
        // When there is no EventSystem, this step is skipped.
        EventSystem.current?.SetSelectedGameObject(options
            ? questionsSlider.gameObject
            : optionsButton.gameObject);
    }

    /// <summary>Applies the volume change the moment the slider moves — the Options panel is the testing ground.</summary>
    private void OnSoundChanged(float step)
    {
        // Stored as a fraction of the slider's maximum, the form Awake reads back.
        PlayerPrefs.SetFloat(VolumeKey, step / soundSlider.maxValue);
        ApplyVolume();
    }

    private void ApplyVolume()
    {
        float volume = soundSlider.value / soundSlider.maxValue;
        AudioListener.volume = volume;      // the master volume, over the mix
        soundValueText.text = Percent(volume);
    }
}
