/// <summary>How the TV swaps screens: questions take turns between three ways in, reveals zoom in, scoreboards
/// slide up, player cards pop, the rest zoom in slowly. Pure decisions and timing; the TV plays the motion.</summary>
public enum TvTransition
{
    SlideFromLeft,
    SlideFromRight,
    Wipe,
    ZoomIn,
    SlideUp,
    Pop,
    SlowZoom,
}

/// <summary>Where a panel sits partway through its settle — shifts as fractions of the panel, scale around its
/// middle, its opacity, plus how far it has revealed, for the wipe only. The easing's already applied.</summary>
public readonly struct TvMotionFrame
{
    public readonly float X, Y, Scale, Alpha, Revealed;

    public TvMotionFrame(float x = 0, float y = 0, float scale = 1, float alpha = 1, float revealed = 1)
        => (X, Y, Scale, Alpha, Revealed) = (x, y, scale, alpha, revealed);
}

public class TvTransitions
{
    private const float QuickSeconds = 0.3f;
    private const float PopSeconds = 0.45f;
    private const float SlowSeconds = 0.5f;

    /// <summary>
    /// Starting scales: the slow zoom starts smaller, so it travels further.
    /// </summary>
    private const float ZoomFrom = 0.8f;
    private const float SlowZoomFrom = 0.65f;

    private static readonly TvTransition[] QuestionTurns =
        { TvTransition.SlideFromLeft, TvTransition.SlideFromRight, TvTransition.Wipe };

    /// <summary>
    /// Per instance, so keep one for the whole game or the question turns restart at the first.
    /// </summary>
    private int questionsShown;

    /// <summary>How a screen comes in (a question takes the next of its three turns). Calling it starts the turn —
    /// deciding a transition is always showing one.</summary>
    public TvTransition For(TvScreen screen) => screen switch
    {
        TvScreen.Question => QuestionTurns[questionsShown++ % QuestionTurns.Length],
        TvScreen.Reveal => TvTransition.ZoomIn,
        TvScreen.Scoreboard => TvTransition.SlideUp,
        TvScreen.Card => TvTransition.Pop,
        _ => TvTransition.SlowZoom,
    };

    /// <summary>Where the panel is a progress of the way through (0..1), eases out; e.g. a slide starts a panel's
    /// width away, a zoom at scale 0.8, a fade at alpha 0.</summary>
    public static TvMotionFrame FrameOf(TvTransition transition, float progress)
    {
        // Cubic ease-out, fast then settling. Progress 0.5 gives 0.875. Progress isn't clamped
        // here.
        var eased = 1 - (1 - progress) * (1 - progress) * (1 - progress);
        return transition switch
        {
            TvTransition.SlideFromLeft => new TvMotionFrame(x: eased - 1),
            TvTransition.SlideFromRight => new TvMotionFrame(x: 1 - eased),
            TvTransition.SlideUp => new TvMotionFrame(y: eased - 1),
            TvTransition.Wipe => new TvMotionFrame(revealed: eased),
            TvTransition.ZoomIn => new TvMotionFrame(alpha: eased, scale: Zoom(ZoomFrom, eased)),
            TvTransition.SlowZoom => new TvMotionFrame(alpha: eased, scale: Zoom(SlowZoomFrom, eased)),
            _ => new TvMotionFrame(alpha: eased),
        };
    }

    /// <summary>
    /// Linear from the start scale up to 1: from 0.8 with eased 0.5 gives 0.9.
    /// </summary>
    private static float Zoom(float from, float eased) => from + (1 - from) * eased;

    /// <summary>How long a transition takes to settle, pops and slow zooms longer than the quick ones.</summary>
    public static float Seconds(TvTransition transition) => transition switch
    {
        TvTransition.Pop => PopSeconds,
        TvTransition.SlowZoom => SlowSeconds,
        _ => QuickSeconds,
    };
}
