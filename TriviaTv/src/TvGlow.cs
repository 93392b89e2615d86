using TMPro;
using UnityEngine;

/// <summary>
/// The one word in a line that arrives last: it pops into place, swells gently while it waits,
/// and a sweep of light passes over it every so often.
///
/// It works on the text's own mesh, scaling and tinting the characters inside the glow link,
/// so the words around it are left as they are.
/// </summary>
public class TvGlow
{
    /// <summary>
    /// The word has to be wrapped in a rich-text link with this id; without it Tick leaves the text
    /// untouched.
    /// </summary>
    public const string Link = "glow"; // the link id the word is wrapped in.

    const float Delay = 0.3f;          // wait before the word pops in.
    const float PopFrom = 0.2f;        // starts small, the same way the rest of the room arrives.
    const float Breathe = 0.04f;       // how far past full size it swells while it waits.
    const float BreathePeriod = 1.6f;  // seconds for one swell.
    const float ShineEvery = 2.2f;     // seconds from one sweep to the next.
    const float ShineSeconds = .7f;    // seconds a sweep takes to cross the word.
    const float ShineWidth = 0.25f;    // width of the band of light, as a fraction of the word.

    TMP_Text text;
    float? startedAt;

    public void Start(TMP_Text glowing)
    {
        text = glowing;
        startedAt = Time.unscaledTime;
        Tick(); // lay it out the same frame, not a frame late.
    }

    public void Stop()
    {
        // Also keeps Stop harmless before Start, when text is still null.
        if (startedAt is null) return;
        startedAt = null;
        text.ForceMeshUpdate(); // put the plain colours back.
    }

    public void Tick()
    {
        if (startedAt is not float started) return;
        // Rebuilding the mesh from layout each tick stops the scale compounding from one frame to
        // the next.
        text.ForceMeshUpdate();
        var info = text.textInfo;
        if (FindLink(info) is not (int first, int count)) return;

        var elapsed = Time.unscaledTime - started - Delay;
        // 0.35 s is the pop length, the same as TvPop's default.
        var arriving = Mathf.Clamp01(elapsed / 0.35f);
        // Scale is 0 through the 0.3 s delay, so the word is invisible until it pops.
        var scale = elapsed < 0 ? 0 : Mathf.LerpUnclamped(PopFrom, 1f, GameView.EaseOutBack(arriving));
        // Cos starts at 1, so the swell starts from exactly full size and peaks at 1.04 halfway
        // through the 1.6 s period.
        if (arriving >= 1) scale *= 1 + Breathe * (1 - Mathf.Cos((elapsed - 0.35f) / BreathePeriod * Mathf.PI * 2)) / 2;

        // One sweep across, then the band sits waiting off the end for a while so the word
        // reads as idle between sweeps rather than as a light that never stops.
        var cycle = elapsed % ShineEvery / ShineSeconds;
        // cycle runs 0 to about 3.1 every 2.2 s; above 1 Lerp clamps, so the band rests at 1.25, a
        // full width past the end, and lights nothing.
        var bounds = Bounds(info, first, count);

        for (int i = first; i < first + count; i++)
        {
            var character = info.characterInfo[i];
            if (!character.isVisible) continue; // spaces have no mesh.
            var mesh = info.meshInfo[character.materialReferenceIndex];
            var middle = (character.bottomLeft.x + character.topRight.x) / 2;
            // 0 at the word's left edge, 1 at its right.
            var along = Mathf.InverseLerp(bounds.min.x, bounds.max.x, middle);

            // Only after the word has landed, and only while the band is crossing this
            // character.
            var lit = elapsed > 0.35f ? Mathf.Clamp01(1 - Mathf.Abs(along - Mathf.Lerp(-ShineWidth, 1 + ShineWidth, cycle)) / ShineWidth) : 0;

            // lit is 1 at the band's centre and falls to 0 a band-width either side.
            for (int v = 0; v < 4; v++)
            {
                var index = character.vertexIndex + v;
                // Scaled about the word's centre, so it grows in place.
                mesh.vertices[index] = bounds.center + (mesh.vertices[index] - bounds.center) * scale;
                // At most 80% of the way to white; alpha is kept.
                mesh.colors32[index] = Color32.Lerp(mesh.colors32[index], new Color32(255, 255, 255, mesh.colors32[index].a), lit * 0.8f);
            }
        }

        // Only vertices and colours are uploaded; no fresh layout.
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices | TMP_VertexDataUpdateFlags.Colors32);
    }

    /// <summary>Character range of the glowing word once the text has been laid out.</summary>
    static (int First, int Count)? FindLink(TMP_TextInfo info)
    {
        for (int i = 0; i < info.linkCount; i++)
            if (info.linkInfo[i].GetLinkID() == Link)
                return (info.linkInfo[i].linkTextfirstCharacterIndex, info.linkInfo[i].linkTextLength);
        return null;
    }

    static Bounds Bounds(TMP_TextInfo info, int first, int count)
    {
        // Seeded from a real corner, since a default Bounds would drag the box out to the origin.
        var b = new Bounds(info.characterInfo[first].bottomLeft, Vector3.zero);
        for (int i = first; i < first + count; i++)
        {
            b.Encapsulate(info.characterInfo[i].bottomLeft);
            b.Encapsulate(info.characterInfo[i].topRight);
        }
        return b;
    }
}
