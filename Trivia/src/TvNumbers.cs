/// <summary>How the TV's numeric readouts continue: scores count up and seconds count down on every refresh of the
/// screen, so each has to stay the same width while it changes — a proportional font on its own would jitter the
/// row under it left and right with every digit. Digits are set monospaced instead. Pure.</summary>
public static class TvNumbers
{
    /// <summary>The fixed advance given to every character of a figure.</summary>
    private const string DigitWidth = "0.6em";

    /// <summary>A figure that stays put while its digits change, padded on the left with spaces to as many places as
    /// the widest value has.</summary>
    public static string Steady(int value, int widest)
    {
        // Pads to the digit count of widest: 7 with widest 120 becomes "  7". A longer value is
        // not cut.
        var text = value.ToString().PadLeft(widest.ToString().Length);
        // The tag gives every character the same advance, so changing digits don't shift the row.
        return $"<mspace={DigitWidth}>{text}</mspace>";
    }
}
