/// <summary>The kinds of full-screen card the TV switches between — each kind picks how the swap is shown.</summary>
public enum TvScreen
{
    Question,
    Reveal,
    Scoreboard,
    Card,
    /// <summary>
    /// No case of its own in For, so it takes the slow zoom.
    /// </summary>
    GameOver,
}
