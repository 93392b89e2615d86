namespace Trivia;

// The fake players who fill a small room: each gets one answer at a random moment inside the
// question, the right one most of the time and the filler answer otherwise.
public class FakeAutoAnswers
{
    // The latest a fake answers, counted from the moment the answers are planned.
    public const double MaxDelaySeconds = 10;
    /// <summary>
    /// Each fake's own chance of being right, so about three in five answer right.
    /// </summary>
    public const double RightShare = 0.6;
    public const string WrongAnswer = "No idea";

    private readonly Random random;
    private readonly List<(string playerId, double due, string answer)> planned = [];

    public FakeAutoAnswers(Random random)
    {
        this.random = random;
    }

    /// Spreads `playerIds` over the seconds after `now`, replacing any earlier plan.
    public void Plan(IEnumerable<string> playerIds, string rightAnswer, double now, string wrongAnswer = WrongAnswer)
    {
        // Fakes from an earlier plan that hadn't answered yet are dropped and never answer.
        planned.Clear();
        foreach (var playerId in playerIds)
            planned.Add((playerId, now + random.NextDouble() * MaxDelaySeconds,
                         random.NextDouble() < RightShare ? rightAnswer : wrongAnswer));
    }

    public List<(string playerId, string answer)> Due(double now)
    {
        // Entries due at or before now are handed out once, then removed.
        var due = planned.Where(p => p.due <= now).Select(p => (p.playerId, p.answer)).ToList();
        planned.RemoveAll(p => p.due <= now);
        return due;
    }
}
