using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// The TV's column of player badges, one row per board slot, so each badge
/// reads as the start of its name's row; shared by the lobby's roster and the
/// scoreboard.
public class TvBadgeList
{
    /// Indents a row's name past its badge.
    public const string RowIndent = "<space=1.3em>";

    readonly TMP_Text column;
    readonly List<TvBadge> badges = new();

    public TvBadgeList(TMP_Text column, int rows = TvColumns.RowsPerColumn)
    {
        this.column = column;
        // Badges are children of the column, so their local positions are in its space; the column
        // also supplies the letter's style.
        for (var i = 0; i < rows; i++) badges.Add(new TvBadge(column.transform, column));
    }

    /// Scales or moves a row's badge; Show places the badges afresh.
    public void Scale(int row, float scale) => badges[row].Rect.localScale = Vector3.one * scale;
    /// <summary>
    /// The offset is from the row's resting place, not added to the last move.
    /// </summary>
    public void Move(int row, Vector2 offset) => Place(row, offset);

    void Place(int row, Vector2 offset)
    {
        var size = column.fontSize;
        // Each name must sit on exactly one line, since row indexes the line.
        var line = column.textInfo.lineInfo[row];
        badges[row].Resize(size);
        // The holder's left edge is where the <indent> row starts.
        badges[row].Rect.localPosition = new Vector2(
            column.rectTransform.rect.xMin + size / 2,
            (line.ascender + line.descender) / 2) + offset;
    }

    public void Show(IReadOnlyList<(string name, int seat)> people)
    {
        // textInfo must reflect the current text before its lines are read.
        column.ForceMeshUpdate();
        var size = column.fontSize;
        for (var row = 0; row < badges.Count; row++)
        {
            // Rows past the people are hidden; people past the last row get no badge.
            if (row >= people.Count) { badges[row].Hide(); continue; }
            badges[row].Show(people[row].name, people[row].seat, size);
            Place(row, Vector2.zero);
        }
    }
}
