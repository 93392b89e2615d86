using UnityEngine;

/// <summary>
/// The lobby music: an intro clip, and a clip to loop while the lobby lasts.
/// </summary>
[CreateAssetMenu(menuName = "Trivia/Lobby Music")]
public class LobbyMusic : ScriptableObject
{
    /// <summary>
    /// Either clip left unset in the asset stays null.
    /// </summary>
    public AudioClip loop;
    public AudioClip intro;
}
