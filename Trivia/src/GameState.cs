/// <summary>Where the game is — shared by host, TV and phones.</summary>
public enum GameState
{
    /// <summary>
    /// Host, TV and phones all read these same values, so they must agree.
    /// </summary>
    Lobby,
    RoundIntro,
    Question,
    Reveal,
    Scoreboard,
    FinalIntro,
    FinalWager,
    FinalQuestion,
    FinalReveal,
    GameOver
}
