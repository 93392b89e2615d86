using Trivia.Contracts;

namespace Trivia;

/// <summary>
/// Every step goes through Move, which checks the current state; from any other state a call
/// returns false and raises nothing.
/// </summary>
public class GameStateMachine
{
    public GameState State { get; private set; } = GameState.Lobby;
    public int QuestionCount { get; private set; }
    public int QuestionIndex { get; private set; }

    // a round is a whole number of questions; the last round takes whatever is left over
    public int QuestionsPerRound { get; private set; }
    /// <summary>
    /// Rounds are counted rounding up: 10 questions at 4 a round make 3 rounds, the last with 2.
    /// Until a game begins QuestionsPerRound is 0 and these divide by zero.
    /// </summary>
    public int RoundCount => (QuestionCount + QuestionsPerRound - 1) / QuestionsPerRound;
    public int Round => QuestionIndex / QuestionsPerRound;
    public int QuestionInRound => QuestionIndex % QuestionsPerRound;

    // Whether this game has a final round at all.
    public bool HasFinal { get; private set; } = true;

    public event Action<GameState, GameState>? StateChanged;

    public bool StartGame(int questionCount, int questionsPerRound, bool hasFinal = true) =>
        Begin(GameState.Lobby, questionCount, questionsPerRound, hasFinal);

    public bool PlayAgain(int questionCount, int questionsPerRound, bool hasFinal = true) =>
        Begin(GameState.GameOver, questionCount, questionsPerRound, hasFinal);

    public bool RevealAnswers()
    {
        // The final question has its own reveal.
        if (State == GameState.FinalQuestion)
            return Move(GameState.FinalQuestion, GameState.FinalReveal);
        return Move(GameState.Question, GameState.Reveal);
    }

    // Moves the game on from where it is; false where there is nothing to continue to.
    public bool Continue()
    {
        var from = State;
        var lastQuestion = QuestionIndex + 1 >= QuestionCount;

        switch (from)
        {
            case GameState.RoundIntro:
                return Move(from, GameState.Question);

            // At a round's end or on the last question a reveal goes to the scoreboard; otherwise
            // it falls through to the next question.
            case GameState.Reveal when lastQuestion || QuestionInRound + 1 == QuestionsPerRound:
                return Move(from, GameState.Scoreboard);

            case GameState.Scoreboard when lastQuestion:
                return Move(from, HasFinal ? GameState.FinalIntro : GameState.GameOver);

            case GameState.FinalIntro:
                return Move(from, GameState.FinalWager);

            case GameState.FinalWager:
                return Move(from, GameState.FinalQuestion);

            case GameState.FinalReveal:
                return Move(from, GameState.GameOver);
        }

        // Question leaves only through RevealAnswers; lobby, final question and game over have
        // nothing to continue to.
        if (from is not (GameState.Reveal or GameState.Scoreboard))
            return false;

        // The index moves before the state does, so StateChanged handlers already see the next
        // question.
        QuestionIndex++;
        return Move(from, from == GameState.Scoreboard ? GameState.RoundIntro : GameState.Question);
    }

    /// Restores a game from its saved position, from the lobby only.
    public bool Resume(int questionCount, int questionsPerRound, int questionIndex, bool atFinal, bool hasFinal = true)
    {
        if (State != GameState.Lobby || questionIndex < 0 || questionIndex >= questionCount)
            return false;

        QuestionCount = questionCount;
        QuestionsPerRound = questionsPerRound;
        QuestionIndex = questionIndex;
        HasFinal = hasFinal;

        // A game saved at its final reopens on the final's intro; any other goes straight to its question
        return Move(GameState.Lobby, atFinal ? GameState.FinalIntro : GameState.Question);
    }

    private bool Begin(GameState from, int questionCount, int questionsPerRound, bool hasFinal)
    {
        // StartGame runs only from Lobby, PlayAgain only from GameOver.
        if (State != from || questionCount < 1 || questionsPerRound < 1)
            return false;

        QuestionCount = questionCount;
        QuestionsPerRound = questionsPerRound;
        QuestionIndex = 0;
        HasFinal = hasFinal;
        return Move(from, GameState.RoundIntro);
    }

    private bool Move(GameState from, GameState to)
    {
        if (State != from)
            return false;

        State = to;
        StateChanged?.Invoke(from, to);
        return true;
    }
}
