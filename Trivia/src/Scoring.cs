/// <summary>What a scored answer is made of: the steady amount, the speed bonus, the round's multiplier and the
/// whole points they come to.</summary>
public readonly struct ScoreBreakdown
{
    public readonly double CorrectAnswer;
    public readonly double SpeedBonus;
    public readonly double Multiplier;
    public readonly int Points;

    public ScoreBreakdown(double correctAnswer, double speedBonus, double multiplier, int points)
        => (CorrectAnswer, SpeedBonus, Multiplier, Points) = (correctAnswer, speedBonus, multiplier, points);
}

public static class Scoring
{
    /// <summary>What a player scores for a right answer:
    /// (correct answer + speed bonus × how early), times the round's multiplier — rounded to a whole point,
    /// halves away from zero. The speed factor is 1 at the answer opening
    /// and 0 at time to answer or later: nobody is penalized for answering at the end.</summary>
    public static ScoreBreakdown Score(bool correct, double secondsTaken, double timeToAnswer, int round, ScoringSettings settings) =>
        Score(correct ? 1 : 0, secondsTaken, timeToAnswer, round, settings);

    /// <summary>As above, but for how close a reply came rather than whether it did: the base scales with the credit, where a
    /// wrong answer keeps nothing however early it came (see PartialCredit).</summary>
    public static ScoreBreakdown Score(double credit, double secondsTaken, double timeToAnswer, int round, ScoringSettings settings)
    {
        // The multiplier is reported even when nothing is scored.
        var multiplier = settings.RoundMultipliers[round];
        // Credit at or below zero scores nothing however fast the answer was. Negative credit
        // never takes points away.
        if (credit <= 0) return new ScoreBreakdown(0, 0, multiplier, 0);
        // Clamped so an answer stamped before opening gets at most the full bonus and a late one
        // gets none.
        var speed = Math.Max(0, Math.Min(1, 1 - secondsTaken / timeToAnswer));
        var correctAnswer = settings.CorrectAnswer * credit;
        var speedBonus = settings.SpeedBonus * speed * credit;
        // Example: base 100, bonus 50, 4 s of 10, credit 1, ×2 gives (100 + 30) × 2 = 260. A total
        // of 32.5 rounds to 33.
        return new ScoreBreakdown(correctAnswer, speedBonus, multiplier,
            (int)Math.Round((correctAnswer + speedBonus) * multiplier, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Only the whole-point total, for callers that don't need the breakdown.
    /// </summary>
    public static int Points(bool correct, double secondsTaken, double timeToAnswer, int round, ScoringSettings settings) =>
        Score(correct, secondsTaken, timeToAnswer, round, settings).Points;
}
