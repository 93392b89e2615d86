using UnityEngine;

/// <summary>
/// Slow sine movement around the object's own place, so nothing in the room looks pasted on.
/// Optionally it also sways and breathes. A component rather than an animation clip per
/// object, because the scene is built in code.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TvBob : MonoBehaviour
{
    public float Phase;            // fraction into the cycle, so neighbours aren't in step
    public float Height = 4f;      // px either side of rest
    public float Period = 2.4f;    // seconds for a full swing
    public float SwayDegrees;      // how far it leans as it moves
    public float Breathe;          // fractional scale change at the top of the swing

    RectTransform rect;
    Vector2 restPosition;

    void OnEnable()
    {
        // The rest position is caught on enable. A move made while disabled becomes the new rest;
        // one made while enabled is overwritten the next frame.
        rect = (RectTransform)transform;
        restPosition = rect.anchoredPosition;
    }

    // Back at rest when it stops, so turning it off doesn't strand it somewhere.
    void OnDisable()
    {
        rect.anchoredPosition = restPosition;
        transform.localRotation = Quaternion.identity;
        if (Breathe != 0) transform.localScale = Vector3.one;
    }

    void Update()
    {
        // Unscaled time, so it keeps moving while the game's time scale is 0.
        float wave = Mathf.Sin((Time.unscaledTime / Period + Phase) * Mathf.PI * 2);
        rect.anchoredPosition = restPosition + Vector2.up * (Height * wave);
        if (SwayDegrees != 0)
            transform.localRotation = Quaternion.Euler(0,0, SwayDegrees * Mathf.Cos((Time.unscaledTime / Period + Phase) * Mathf.PI * 2));
        if (Breathe != 0)
            transform.localScale = Vector3.one * (1 + Breathe * (wave + 1) / 2);
    }
}
