/*
 * Checks the points formula, its breakdown and the round-intro wording. The settings give 100 for
 * a right answer, a bonus of 50 for speed, and multipliers 1, 2 and 3 for rounds 0, 1 and 2; every
 * case has a 10-second limit.
 */
namespace Tests.Rules;

public class ScoringTests
{
    static readonly ScoringSettings Settings = new() { CorrectAnswer = 100, SpeedBonus = 50, RoundMultipliers = [1, 2, 3] };

    /// <summary>
    /// The bonus is scaled by the share of time left, kept between 0 and 1. Credit then scales the
    /// sum, and the round's multiplier applies: 0.25 × (100 + 30) × 1 = 32.5, rounded to 33.
    /// </summary>
    [Theory]
    [InlineData(1.0, 4.0, 1, 260)]     // (100 + 50 × 0.6) × 2
    [InlineData(1.0, 0.0, 0, 150)]     // at the opening: the whole bonus
    [InlineData(1.0, 10.0, 2, 300)]    // at time up: no bonus
    [InlineData(1.0, 15.0, 0, 100)]    // late: still no penalty
    [InlineData(1.0, -5.0, 0, 150)]    // stamped before opening: no more than the bonus
    [InlineData(0.5, 4.0, 1, 130)]     // credit scales base and bonus
    [InlineData(0.25, 4.0, 0, 33)]     // 32.5 rounds away from zero
    [InlineData(0.0, 0.0, 2, 0)]
    [InlineData(-1.0, 0.0, 0, 0)]      // never takes points away
    public void Points_come_from_credit_speed_and_the_rounds_multiplier(double credit, double seconds, int round, int points) =>
        Assert.Equal(points, Scoring.Score(credit, seconds, 10, round, Settings).Points);

    [Fact]
    public void The_breakdown_names_its_parts_and_the_multiplier_even_for_nothing()
    {
        // The bool overload gives full credit or none, and each part is reported before the
        // multiplier.
        var right = Scoring.Score(true, 4, 10, 1, Settings);
        Assert.Equal((100.0, 30.0, 2.0, 260), (right.CorrectAnswer, right.SpeedBonus, right.Multiplier, right.Points));
        // A wrong answer still reports round 2's multiplier, 3.
        var wrong = Scoring.Score(false, 0, 10, 2, Settings);
        Assert.Equal((0.0, 0.0, 3.0, 0), (wrong.CorrectAnswer, wrong.SpeedBonus, wrong.Multiplier, wrong.Points));
    }

    /// <summary>
    /// Multipliers 1, 2 and 3 read as normal, double and triple points; other multipliers, such as
    /// 1.5, are written as ×1.5.
    /// </summary>
    [Theory]
    [InlineData(1, 1.0, "Round 1!", "Get ready — Round 1, normal points")]
    [InlineData(2, 2.0, "Round 2. Double points!", "Get ready — Round 2, double points!")]
    [InlineData(3, 3.0, "Round 3. Triple points!", "Get ready — Round 3, triple points!")]
    [InlineData(2, 1.5, "Round 2. ×1.5 points!", "Get ready — Round 2, ×1.5 points!")]
    public void A_round_announces_its_number_and_points(int round, double multiplier, string spoken, string phone)
    {
        Assert.Equal(spoken, RoundIntro.Spoken(round, multiplier));
        Assert.Equal(phone, RoundIntro.PhoneMessage(round, multiplier));
    }
}
