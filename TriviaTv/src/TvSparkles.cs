using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The celebration's sparkles: four-point stars over the letters of the text
// beside them, growing, turning and fading in turn, six at a time. Each
// star is two bars crossed and a small diamond over their middle; the colour
// is the theme's accent, or white. Looks only, so it stops with it.
public class TvSparkles : MonoBehaviour
{
    const int Count = 6;
    const float Life = 0.9f, Every = 0.35f, Size = 46;

    /// <summary>
    /// nextAt starts at 0, so the first Update spawns a star.
    /// </summary>
    float nextAt;
    readonly List<(RectTransform rect, float bornAt)> stars = new();

    void Awake()
    {
        for (int i = 0; i < Count; i++)
            // Born long ago, so a star's first frame is its empty one, not a blink.
            stars.Add((NewStar(), -Life));
    }

    RectTransform NewStar()
    {
        var star = new GameObject("Sparkle", typeof(RectTransform)).GetComponent<RectTransform>();
        star.SetParent(transform, false);
        foreach (float angle in new[] { 0f, 90f })
        {
            var bar = TvShapes.NewImage("Bar", star, TvColours.AccentFill, 3).rectTransform;
            bar.sizeDelta = new Vector2(Size, 7);   // slender, or the cross is a plus sign
            bar.localRotation = Quaternion.Euler(0, 0, angle);
        }
        // The bright middle of the star, turned to a diamond.
        var middle = TvShapes.NewImage("Middle", star, TvColours.AccentFill, 2).rectTransform;
        middle.sizeDelta = Vector2.one * 16;
        middle.localRotation = Quaternion.Euler(0, 0, 45);
        star.gameObject.SetActive(false);
        return star;
    }

    void Update()
    {
        float now = Time.unscaledTime;
        if (now >= nextAt) Spawn(now);

        for (int i = 0; i < stars.Count; i++)
        {
            var (star, bornAt) = stars[i];
            // t runs from 0 to 1 over Life. The sine makes the star full size at 0.45 s and gone
            // again at 0.9 s.
            float t = (now - bornAt) / Life;
            star.gameObject.SetActive(t < 1);
            if (t >= 1) continue;
            // Grows in and shrinks out, turning a quarter as it goes.
            star.localScale = Vector3.one * Mathf.Sin(t * Mathf.PI);
            star.localRotation = Quaternion.Euler(0, 0, 90 * t);
        }
    }

    void Spawn(float now)
    {
        // The next spawn comes between 0.21 s and 0.49 s later.
        nextAt = now + Every * Random.Range(0.6f, 1.4f);
        // A star is reused once its life is over.
        int index = stars.FindIndex(s => now - s.bornAt >= Life);
        if (index < 0) return;   // every star is still shining
        var (star, _) = stars[index];
        var bounds = TryGetComponent(out TMP_Text text)
            ? text.textBounds : new Bounds(Vector3.zero, ((RectTransform)transform).rect.size);
        star.localPosition = new Vector2(
            Random.Range(bounds.min.x, bounds.max.x), Random.Range(bounds.min.y, bounds.max.y));
        // Each star its own colour, so stars crossing over one another read as
        // accent-and-white; the accent most of the time.
        var colour = Random.value < 0.75f ? TvColours.AccentFill : Color.white;
        foreach (var image in star.GetComponentsInChildren<Image>(true)) image.color = colour;
        stars[index] = (star, now);
    }
}
