namespace Trivia;

// Where the game's round settings stop - a loaded gameoptions.json is clamped to the same ends.
//
// "2-8 questions per round, 1-3 rounds", with the time to answer in five-second steps.
public static class GameOptionLimits
{
    public const int MinQuestionsPerRound = 2, MaxQuestionsPerRound = 8;
    public const int MinRounds = 1, MaxRounds = 3;

    // Five-second steps, from 5 to 45 seconds.
    public const int MinTimeToAnswer = 5, MaxTimeToAnswer = 45, TimeToAnswerStep = 5;

    public static int QuestionsPerRound(int n) => Math.Clamp(n, MinQuestionsPerRound, MaxQuestionsPerRound);
    public static int Rounds(int n) => Math.Clamp(n, MinRounds, MaxRounds);

    /// Rounds a requested seconds value to the nearest step, then keeps it in the allowed span.
    public static int TimeToAnswer(double seconds) => Math.Clamp(
        (int)Math.Round(seconds / TimeToAnswerStep, MidpointRounding.AwayFromZero) * TimeToAnswerStep,
        MinTimeToAnswer, MaxTimeToAnswer);

    /// <summary>
    /// Rewrites the options in place; every range is inclusive at both ends.
    /// </summary>
    public static void Fit(GameOptions options)
    {
        options.QuestionsPerRound = QuestionsPerRound(options.QuestionsPerRound);
        options.NumberOfRounds = Rounds(options.NumberOfRounds);
        // 12.5 seconds is 2.5 steps, rounded away from zero to 3, giving 15; 0 rounds to 0 and is
        // clamped up to 5.
        options.TimeToAnswer = TimeToAnswer(options.TimeToAnswer);
    }
}
