/*
 * Groups a trivia game's audio clips into one Unity asset: music, sound effects and spoken TV
 * lines, assigned in the Inspector under these headers.
 */
using UnityEngine;

/// <summary>
/// Adds a Trivia/Game Sounds entry to the Unity Create menu, so instances exist as project assets.
/// </summary>
[CreateAssetMenu(menuName = "Trivia/Game Sounds")]
public class GameSounds : ScriptableObject
{
    [Header("Music")]
    public AudioClip inGameMusic;
    public AudioClip finalMusic;
    public AudioClip gameOverMusic;

    [Header("Effects")]
    public AudioClip tick;
    public AudioClip hurryTick;
    public AudioClip gameStartFanfare;
    public AudioClip roundIntroJingle;
    public AudioClip whoosh;
    public AudioClip answerIn;
    public AudioClip allIn;
    public AudioClip timesUp;
    public AudioClip revealCorrect;
    public AudioClip crowdApplause;
    public AudioClip crowdAww;
    public AudioClip crowdOoh;
    public AudioClip finalTimpani;
    public AudioClip wager;
    public AudioClip winnerTada;
    public AudioClip winnerCheer;

    [Header("TV lines")]
    public AudioClip[] roundIntroSpeech;
    public AudioClip finalQuestionSpeech;
    public AudioClip wagersSpeech;
    public AudioClip winnerSpeech;        // one player
    public AudioClip winnersSpeech;       // multiple players
}
