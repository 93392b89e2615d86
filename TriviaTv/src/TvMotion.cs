using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays one TvTransition on an overlay's panel: its position, scale, opacity and a
/// left-to-right wipe, frame by frame.
/// </summary>
public class TvMotion
{
    readonly RectTransform panel;
    readonly CanvasGroup fade;
    readonly RectMask2D wipe;
    TvTransition current;
    float startedAt;
    bool playing;

    public TvMotion(RectTransform panel, CanvasGroup fade)
    {
        this.panel = panel;
        this.fade = fade;
        // Added once; kept disabled whenever the panel is fully revealed, so nothing is clipped.
        wipe = panel.gameObject.AddComponent<RectMask2D>();
        wipe.enabled = false;
    }

    public void Play(TvTransition transition)
    {
        current = transition;
        startedAt = Time.unscaledTime;
        playing = true;
        Apply(0);
    }

    public void Tick()
    {
        if (!playing) return;
        // Clamped, so the last tick always applies progress 1 before playing stops.
        var progress = Mathf.Clamp01((Time.unscaledTime - startedAt) / TvTransitions.Seconds(current));
        Apply(progress);
        playing = progress < 1;
    }

    // Offsets are fractions of the panel's own size, so the same numbers work for any panel.
    void Apply(float progress)
    {
        var frame = TvTransitions.FrameOf(current, progress);
        var size = panel.rect.size;
        // Fractions of the panel: X 0.5 on an 800 px panel moves it 400 px.
        panel.anchoredPosition = new Vector2(frame.X * size.x, frame.Y * size.y);
        panel.localScale = Vector3.one * frame.Scale;
        fade.alpha = frame.Alpha;

        wipe.enabled = frame.Revealed < 1;
        // Padding's z is the right edge: Revealed 0.25 on 800 px clips 600 px from the right.
        wipe.padding = new Vector4(0, 0, size.x * (1 - frame.Revealed), 0);
    }
}
