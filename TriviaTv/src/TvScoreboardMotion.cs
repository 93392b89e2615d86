using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Every motion on the scoreboard: rows gliding to their new places when scores
// change, a new row sliding up from under its column, and any leaver sliding
// into the space under its column while it fades out.
public class TvScoreboardMotion
{
    public class Row
    {
        public readonly int From;        // where the row stood; negative for a row that is new
        public readonly int Before, After;
        public readonly string Name;     // on the card, for the badges
        public readonly int Seat;
        public readonly System.Func<int, bool, string> Text;   // count, and whether the new standing shows
        public Row(int from, int before, int after, string name, int seat, System.Func<int, bool, string> text)
        { From = from; Before = before; After = after; Name = name; Seat = seat; Text = text; }
    }

    const float Wait = 1.1f, Seconds = 1.1f;   // let the score count settle, then glide over
    readonly TMP_Text left, right;
    readonly TvBadgeList leftBadges, rightBadges;
    readonly TMP_Text leaving;                 // a separate layout, made for the leavers alone
    readonly TvBadgeList leavingBadges;
    float? startedAt;
    readonly List<Row> rows = new(), leavers = new();

    public TvScoreboardMotion(TMP_Text left, TMP_Text right, TvBadgeList leftBadges, TvBadgeList rightBadges)
    {
        this.left = left; this.right = right;
        this.leftBadges = leftBadges; this.rightBadges = rightBadges;
        // Giving it the same parent as the left column makes the copied anchors and offsets cover
        // the same rectangle.
        leaving = new GameObject("Leaving", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        leaving.transform.SetParent(left.transform.parent, false);
        leaving.raycastTarget = false;
        leavingBadges = new TvBadgeList(leaving, RoomMode.FocusedMaxPlayers);
        leaving.gameObject.SetActive(false);
    }

    public void Start(IEnumerable<Row> shown, IEnumerable<Row> fallen)
    {
        // Stop finishes any running motion at its end state before the new rows replace the old
        // ones.
        Stop();
        rows.AddRange(shown); leavers.AddRange(fallen);
        startedAt = Time.unscaledTime;
        if (leavers.Count > 0) ShowLeaving();
        Tick();
    }

    public void Stop()
    {
        if (startedAt == null) return;
        // This snaps the rows to their final text and places before the lists are cleared, so an
        // interrupted motion never leaves rows stranded mid-glide.
        Apply(1f);
        startedAt = null; rows.Clear(); leavers.Clear();
        leaving.gameObject.SetActive(false);
    }

    public void Tick()
    {
        if (startedAt is not float started) return;
        // t stays 0 for the first Wait seconds and then rises to 1 over Seconds. For example, 1.65
        // s after Start gives t = 0.5. Unscaled time keeps the motion running when the time scale
        // is changed.
        float t = Mathf.Clamp01((Time.unscaledTime - started - Wait) / Seconds);
        Apply(EaseInOut(t));
        if (t >= 1) Stop();
    }

    /// <summary>
    /// This maps 0 to 0, 0.5 to 0.5 and 1 to 1, with no speed at either end.
    /// </summary>
    static float EaseInOut(float t) => t * t * (3 - 2 * t);

    // The leavers' own layout, laid over the left column with the same look,
    // so their lines can be moved without disturbing the scoreboard's columns.
    void ShowLeaving()
    {
        var rect = leaving.rectTransform; var source = left.rectTransform;
        rect.anchorMin = source.anchorMin; rect.anchorMax = source.anchorMax;
        rect.pivot = source.pivot;
        rect.offsetMin = source.offsetMin; rect.offsetMax = source.offsetMax;
        leaving.font = left.font; leaving.color = left.color;
        leaving.alignment = left.alignment;
        leaving.textWrappingMode = left.textWrappingMode;
        leaving.enableAutoSizing = false;   // the columns' own size, not whatever the sizing picks
        leaving.gameObject.SetActive(true);
        leaving.fontSize = left.fontSize;
        leaving.text = LeavingText(0f);
        leavingBadges.Show(leavers.Select(l => (l.Name, l.Seat)).ToList());
    }

    string LeavingText(float progress) =>
        string.Join("\n", leavers.Select(l => TvBadgeList.RowIndent + l.Text(Count(l, progress), progress >= 0.5f)));

    void Apply(float progress)
    {
        // The text switches to the new standing halfway through the glide.
        TvColumns.Fill(left, right, rows.Select(r => TvBadgeList.RowIndent + r.Text(Count(r, progress), progress >= 0.5f)));
        // Centre reads lineInfo, so the meshes must reflect the text just filled before any offset
        // is worked out.
        left.ForceMeshUpdate(); right.ForceMeshUpdate();   // the glide reads this frame's positions

        for (int i = 0; i < rows.Count; i++)
        {
            var (text, badges, line) = RowAt(i);
            bool newcomer = rows[i].From < 0;   // spawned under the column, not glided out from beside it
            Vector3 from = newcomer ? UnderColumn(i) : Centre(rows[i].From);
            // The offset shrinks to zero as progress reaches 1, so every row ends on its own line.
            // It is converted into the text's local space because mesh vertices are local.
            var offset = (Vector2)text.transform.InverseTransformVector((from - Centre(i)) * (1 - progress));
            // A new row fades in as it glides up.
            float opacity = newcomer ? progress : 1f;
            MoveLine(text.textInfo, line, offset, opacity);
            badges.Move(line, offset);
            badges.Scale(line, opacity);
        }
        Upload(left); Upload(right);
        if (leavers.Count > 0) ApplyLeaving(progress);
    }

    void ApplyLeaving(float progress)
    {
        leaving.fontSize = left.fontSize;   // follow the columns if they resized
        leaving.text = LeavingText(progress);
        leaving.ForceMeshUpdate();
        for (int i = 0; i < leavers.Count; i++)
        {
            // Line i is leaver i only while each leaver's text stays on one line, as LeavingText
            // joins them with line breaks.
            var info = leaving.textInfo.lineInfo[i];
            var from = leaving.transform.TransformPoint(new Vector3(leaving.rectTransform.rect.xMin, (info.ascender + info.descender) / 2));
            // A leaver's From indexes a line of the current rows, since Centre and UnderColumn
            // read the new layout's positions.
            var to = Vector3.Lerp(Centre(leavers[i].From), UnderColumn(leavers[i].From), progress);
            var offset = (Vector2)leaving.transform.InverseTransformVector(to - from);
            // Leavers glide below their column and fade out on the way.
            MoveLine(leaving.textInfo, i, offset, 1 - progress);
            leavingBadges.Move(i, offset);
            leavingBadges.Scale(i, 1 - progress);
        }
        Upload(leaving);
    }

    static void Upload(TMP_Text text)
    {
        if (text.textInfo.characterCount > 0)   // a page with nothing on it has no mesh at all
            text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices | TMP_VertexDataUpdateFlags.Colors32);
    }

    /// <summary>
    /// A row going from 10 to 20 shows 15 at progress 0.5.
    /// </summary>
    static int Count(Row row, float progress) => Mathf.RoundToInt(Mathf.Lerp(row.Before, row.After, progress));
    int LeftRows => ColumnSplit.LeftCount(rows.Count);
    (TMP_Text text, TvBadgeList badges, int line) RowAt(int index) =>
        index >= LeftRows ? (right, rightBadges, index - LeftRows) : (left, leftBadges, index);

    // Line centres are taken in world space, so a row gliding into the other
    // column lands right.
    Vector3 Centre(int index)
    {
        var (text, _, line) = RowAt(index);
        var info = text.textInfo.lineInfo[line];
        return text.transform.TransformPoint(
            new Vector3(text.rectTransform.rect.xMin, (info.ascender + info.descender) / 2));
    }

    // The empty line just under the last row of the given row's column, one
    // line pitch below it.
    Vector3 UnderColumn(int index)
    {
        // On the right, the column's last row is the last row of all.
        int from = index < LeftRows ? LeftRows - 1 : rows.Count - 1;
        // The pitch is the distance between the first two rows. With fewer than two rows it falls
        // back to 50 units straight down.
        var pitch = rows.Count > 1 ? Centre(1) - Centre(0) : Vector3.down * 50;
        return Centre(from) + pitch;
    }

    // A line's every visible character, moved by the offset and faded down to
    // its opacity, on whichever layout it is drawn in.
    static void MoveLine(TMP_TextInfo info, int line, Vector2 offset, float opacity)
    {
        var span = info.lineInfo[line];
        for (int c = span.firstCharacterIndex; c <= span.lastCharacterIndex; c++)
        {
            var ch = info.characterInfo[c];
            if (!ch.isVisible) continue;
            var mesh = info.meshInfo[ch.materialReferenceIndex];
            for (int v = 0; v < 4; v++)
            {
                mesh.vertices[ch.vertexIndex + v] += (Vector3)offset;
                // Each Apply rebuilds the mesh first, so the offset and fade are applied to fresh
                // vertices and never pile up from frame to frame.
                mesh.colors32[ch.vertexIndex + v].a = (byte)(mesh.colors32[ch.vertexIndex + v].a * opacity);
            }
        }
    }
}
