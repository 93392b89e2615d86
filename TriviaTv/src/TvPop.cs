using UnityEngine;

/// <summary>
/// Pops a single object in from small to full size with EaseOutBack, after an optional delay,
/// so tiles can drop in one after another rather than all at once.
/// Playing again restarts the pop.
/// </summary>
public class TvPop : MonoBehaviour
{
    float startsAt;
    float seconds;
    float from;
    public static void Play(Component target, float delay = 0, float from = 0.2f, float seconds = 0.35f)
    {
        // Reuses the existing component, so playing again restarts the pop.
        if (!target.TryGetComponent<TvPop>(out var pop)) pop = target.gameObject.AddComponent<TvPop>();
        pop.startsAt = Time.unscaledTime + delay;
        pop.seconds = seconds;
        pop.from = from;
        pop.enabled = true;
        // Applies the scale this frame, so the object doesn't show at full size for one frame
        // before its delay.
        pop.Update();
    }

    void Update()
    {
        var t = (Time.unscaledTime - startsAt) / seconds;
        // Hidden at 0 while waiting; LerpUnclamped keeps EaseOutBack's overshoot past full size.
        transform.localScale = Vector3.one * (t < 0 ? 0 : Mathf.LerpUnclamped(from, 1f, GameView.EaseOutBack(Mathf.Min(1f, t))));
        if (t >= 1) enabled = false;
    }

    /// <summary>
    /// Disabling, whether at the end or by deactivation mid-pop, leaves the object at full size.
    /// </summary>
    void OnDisable() => transform.localScale = Vector3.one;
}
