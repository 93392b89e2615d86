namespace Trivia;

// How many of a room's rows the big screen puts in its left column before what's left over
// goes in its right one.
public static class ColumnSplit
{
    // A room that fits in this many rows stays in one column; past it, the rows split in two.
    public const int RowsPerColumn = 8;

    /// The players sitting in the left column: the left one takes the extra player of an odd count.
    /// One short column stays whole.
    public static int LeftCount(int shown) => shown > RowsPerColumn ? (shown + 1) / 2 : shown;
}
