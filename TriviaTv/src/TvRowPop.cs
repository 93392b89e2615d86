using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes changed rows pop: each given line of text, and its badges, scales up from small to
/// full size, one row after another.
///
/// Only rows that actually moved pop, because an animation on a row that didn't change
/// teaches you to stop looking at the board.
/// </summary>
public class TvRowPop
{
    public const float Seconds = 0.35f; // how long each row takes to land.
    const float From = 0.2f;    // starts small, like everything else here.

    /// <summary>
    /// Line is an index into that text's laid-out lines.
    /// </summary>
    readonly List<(TMP_Text Text, TvBadgeList Badges, int Line)> rows = new();
    // Things that pop along with the first row without being a line of text.
    readonly List<RectTransform> others = new();
    float? startedAt;
    float delay;     // how long the first row waits.
    float stagger;   // how far apart the rows start, so a board doesn't move as one slab.

    public void Start(IEnumerable<(TMP_Text, TvBadgeList, int)> newRows, IEnumerable<RectTransform> alsoPop,
        float wait = 0, float rowStagger = 0)
    {
        // Any rows still popping snap to full size before the new set starts.
        Stop();
        rows.AddRange(newRows);
        others.AddRange(alsoPop);
        // With nothing to pop it never starts, so Tick does nothing.
        if (rows.Count == 0 && others.Count == 0) return;
        startedAt = Time.unscaledTime;
        delay = wait;
        stagger = rowStagger;
        Apply(0);
    }

    public void Stop()
    {
        if (startedAt is not null)
            Apply(float.MaxValue); // back to full size.
        startedAt = null;
        rows.Clear();
        others.Clear();
    }

    public void Tick()
    {
        if (startedAt is not float started) return;
        var elapsed = Time.unscaledTime - started;
        Apply(elapsed);
        // 4 rows with delay 0.2 and stagger 0.1 finish at 0.2 + 0.3 + 0.35 = 0.85 s.
        if (elapsed >= delay + stagger * Mathf.Max(0, rows.Count - 1) + Seconds) Stop();
    }

    /// <summary>Where in its pop a row is at this moment; zero until it is its turn.</summary>
    float ScaleAt(float elapsed, int row)
    {
        // With delay 0.2 and stagger 0.1, row 2 starts at 0.4 s.
        var progress = (elapsed - delay - row * stagger) / Seconds;
        return progress < 0 ? 0 : Mathf.LerpUnclamped(From, 1f, GameView.EaseOutBack(Mathf.Min(1f, progress)));
    }

    void Apply(float elapsed)
    {
        // Every text is laid out afresh first, so the scaling starts from the current layout
        // rather than from last frame's scaled vertices.
        foreach (var t in rows.Select(r => r.Text).Distinct()) t.ForceMeshUpdate();
        // Several rows can share one text, so each text is laid out once before any scaling and
        // uploaded once after.
        for (int i = 0; i < rows.Count; i++)
        {
            var (text, badges, line) = rows[i];
            var scale = ScaleAt(elapsed, i);
            ScaleLine(text.textInfo, line, scale);
            badges.Scale(line, scale);
        }
        foreach (var t in rows.Select(r => r.Text).Distinct()) t.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);

        // These follow row 0's timing.
        foreach (var other in others) other.localScale = Vector3.one * ScaleAt(elapsed, 0);
    }

    static void ScaleLine(TMP_TextInfo info, int line, float scale)
    {
        // A line the text no longer has is skipped.
        if (line >= info.lineCount) return;
        var span = info.lineInfo[line];
        // The line's horizontal centre, and halfway between its ascender and descender.
        var middle = new Vector3((span.lineExtents.min.x + span.lineExtents.max.x) / 2, (span.ascender + span.descender) / 2);

        for (int c = span.firstCharacterIndex; c <= span.lastCharacterIndex; c++)
        {
            var character = info.characterInfo[c];
            if (!character.isVisible) continue; // spaces have no mesh to move.
            var vertices = info.meshInfo[character.materialReferenceIndex].vertices;
            for (int i = 0; i < 4; i++)
                vertices[character.vertexIndex + i] = middle + (vertices[character.vertexIndex + i] - middle) * scale;
        }
    }
}
