using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Splits a list of rows across two text columns and spaces the lines out so each column is
/// divided into a fixed number of rows.
/// </summary>
public static class TvColumns
{
    public const int RowsPerColumn = 8;

    /// <summary>
    /// Fills the two columns and returns how many rows went into the left one.
    /// </summary>
    public static int Fill(TMP_Text left, TMP_Text right, IEnumerable<string> rows)
    {
        var all = rows.ToList();
        int split = ColumnSplit.LeftCount(all.Count);
        left.text = string.Join("\n", all.Take(split));
        right.text = string.Join("\n", all.Skip(split));
        Spread(left); Spread(right);
        return split;
    }

    /// <summary>
    /// Fixed rows of RowsPerColumn keeps every player's results in the same place from one
    /// screen to the next.
    /// </summary>
    static void Spread(TMP_Text column)
    {
        column.lineSpacing = 0;
        column.ForceMeshUpdate();
        if (column.textInfo.lineCount == 0) return;
        // Spacing is zeroed first so the height measured here is the font's own. Example: 480 px
        // tall column, 8 rows = 60 per row; natural 40 leaves 20, so at font size 40 lineSpacing
        // is 50. Max(0) means rows are never squeezed.
        float natural = column.textInfo.lineInfo[0].lineHeight;
        // lineSpacing is added on top of the natural height and expressed as a percentage of
        // the font size, so the extra has to be converted back out of what we want.
        column.lineSpacing = Mathf.Max(0, column.rectTransform.rect.height / RowsPerColumn - natural) / column.fontSize * 100;
    }
}
