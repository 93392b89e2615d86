/*
 * Drives the TV game panel: each public screen method calls Show, which stops every running
 * animation, hides the lobby and the optional widgets, sets the main text and can play a
 * transition. The caller then turns back on the header, timer, frame or columns it needs. Update
 * advances the helper animators each frame, and also runs the card pop and the reveal count-up on
 * unscaled time. ShowColumns splits player rows across two text columns and records leftRows, and
 * RowAt uses that split to find a row again for pops. Awake must run before any screen is shown,
 * because it builds the board, motion, badge and confetti helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameView : MonoBehaviour
{
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private TMP_Text gameText;
    [SerializeField] private CanvasGroup gamePanelFade;
    [SerializeField] private TMP_Text headerText;
    [SerializeField] private GameObject timerBar;
    [SerializeField] private Image timerFill;
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private TMP_Text leftColumn;
    [SerializeField] private TMP_Text rightColumn;
    /// <summary>
    /// How many rows the last ShowColumns call put in the left column; the rest went to the right
    /// column.
    /// </summary>
    private int leftRows;
    [SerializeField] private TMP_Text finalAnswerText;
    [SerializeField] private GameObject mainMenuButton;

    private readonly TvTransitions transitions = new TvTransitions();
    private TvBoard board;
    private TvMotion motion;
    private readonly TvRowPop rowPop = new TvRowPop();
    private readonly TvGlow answerGlow = new TvGlow();
    private TvBadgeList leftBadges;
    private TvBadgeList rightBadges;
    private TvScoreboardMotion scoreboardMotion;
    private TvConfetti confetti;
    private Subtitles subtitles;

    private const string FinalHeader = "Final Question";

    /// <summary>
    /// Top of the rows under the text on the final-wager screen.
    /// </summary>
    private float wagerListTop;

    /// <summary>
    /// At or below this many seconds left, ShowTimer switches to the hurry colour and makes the
    /// digits beat.
    /// </summary>
    private const float HurrySeconds = 5f;
    private const float BeatFrom = 1.6f;
    private const float BeatSeconds = 0.45f;
    /// <summary>
    /// Delay before revealed rows start popping; TickCountUp also waits this long before counting.
    /// </summary>
    private const float RevealRowsWait = 0.6f;
    private const float RevealRowStagger = 0.07f;
    private const float CountUpSeconds = 1.2f;
    /// <summary>
    /// Starting scale of a card's pop; Update grows it to 1 with an overshoot.
    /// </summary>
    private const float PopFrom = 0.4f;

    /// <summary>
    /// Bottom space kept clear under the final scoreboard, where the main menu button appears.
    /// </summary>
    private const float ButtonSpace = 200f;
    private const float TimerBottom = 195f;

    private const float QuestionTop = 225f;
    private const float QuestionMaxSize = 96f;
    private const float QuestionMinSize = 54f;

    private const float TextInset = 60f;

    private const float PanelPadding = 34f;
    private const float PanelTop = 150f;
    private const float PanelTextGap = 48f;
    private const float ListGap = 34f;
    private const float ListSize = 52f;
    private const float ScoreboardSize = 84f;
    private const float ScoreboardInset = 110f;
    private const float CountSize = 80f;

    /// <summary>
    /// Full length of the current countdown, used as the denominator for the timer fill; zero
    /// leaves the fill empty.
    /// </summary>
    private float timeToAnswer;
    /// <summary>
    /// Unscaled time when the current card pop began, or null when no pop is running.
    /// </summary>
    private float? popStartedAt;

    void Awake()
    {
        TvShapes.Dress(transform);
        board = new TvBoard((RectTransform)gamePanel.transform, gameText);
        motion = new TvMotion((RectTransform)gamePanel.transform, gamePanelFade);
        leftBadges = new TvBadgeList(leftColumn, TvColumns.RowsPerColumn);
        rightBadges = new TvBadgeList(rightColumn, TvColumns.RowsPerColumn);
        scoreboardMotion = new TvScoreboardMotion(leftColumn, rightColumn, leftBadges, rightBadges);
        confetti = new TvConfetti((RectTransform)gamePanel.transform);
        subtitles = FindFirstObjectByType<Subtitles>(FindObjectsInactive.Include);
        PlaceTimer();
    }

    /// <summary>
    /// The timer stretches across the top edge, from 60 in on the left to 260 in on the right, and
    /// covers 155 to 195 below the top, which makes it 40 units tall.
    /// </summary>
    private void PlaceTimer()
    {
        var rect = (RectTransform)timerBar.transform;
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = Vector2.one;
        rect.offsetMin = new Vector2(TextInset, -TimerBottom);
        rect.offsetMax = new Vector2(-260, -155);

        TvShapes.Round(rect.GetComponent<Image>(), 20f);
        TvShapes.Round(timerFill, 20f);
    }

    void Update()
    {
        motion.Tick();
        rowPop.Tick();
        answerGlow.Tick();
        TickCountUp();
        scoreboardMotion.Tick();
        confetti.Tick();

        // t is the fraction of the Pop transition that has elapsed, capped at 1. At t = 1 the
        // scale lands on exactly 1 and the pop is cleared.
        if (popStartedAt is { } popped)
        {
            var t = Mathf.Min(1, (Time.unscaledTime - popped) / TvTransitions.Seconds(TvTransition.Pop));
            gameText.rectTransform.localScale = Vector3.one * Mathf.LerpUnclamped(PopFrom, 1, EaseOutBack(t));
            if (t >= 1) popStartedAt = null;
        }
    }

    /// <summary>
    /// Returns 0 at t = 0 and 1 at t = 1, and rises above 1 in between. For example, t = 0.8 gives
    /// s = -0.2 and 1 - 0.0216 + 0.068 = 1.0464.
    /// </summary>
    public static float EaseOutBack(float t)
    {
        var s = t - 1;
        return 1 + 2.7f * s * s * s + 1.7f * s * s;
    }

    /// <summary>
    /// Writes at most one decimal with invariant culture, so 1.5 becomes "1.5" and 2.0 becomes "2".
    /// </summary>
    private static string Number(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    public void ShowFinalIntro(string category) => ShowCard(
        $"<size=180><color={TvColours.Accent}>Final Question</color></size>\n<size=90>Category: <noparse>{category}</noparse></size>");

    /// <summary>
    /// The timer takes both the full length and the seconds still left, so the bar can start
    /// part-empty. The list top measured here is stored for later calls to UpdateFinalWagers.
    /// </summary>
    public void ShowFinalWager(string category, IEnumerable<(string name, int seat, bool wagered)> players, float seconds, float secondsLeft)
    {
        Show($"<size=110><color={TvColours.Accent}>Place your wagers!</color></size>\n<size=70>Category: <noparse>{category}</noparse></size>",
            TvScreen.Question,
            TextAlignmentOptions.Top,
            199,
            true);
        wagerListTop = FrameAroundText(QuestionTop);

        headerText.text = FinalHeader;
        headerText.gameObject.SetActive(true);

        timeToAnswer = seconds;
        timerBar.SetActive(true);
        ShowTimer(secondsLeft);

        UpdateFinalWagers(players);
    }

    /// <summary>
    /// Community rooms, as judged by RoomMode.IsCommunity on the player count, get the board's
    /// answered summary instead of one row per player. Otherwise the rows go below wagerListTop, so
    /// ShowFinalWager must have run first.
    /// </summary>
    public void UpdateFinalWagers(IEnumerable<(string name, int seat, bool wagered)> players)
    {
        var all = players.ToList();
        if (RoomMode.IsCommunity(all.Count))
        {
            board.ShowAnswered(all, "wagered");
            return;
        }

        ShowColumns(all.Select(p => (WagerRow(p.name, p.wagered), p.name, p.seat)), wagerListTop, TextInset, ListSize);
    }

    /// <summary>
    /// An unwagered row draws an invisible tick of the same width and a muted ellipsis at 1.3em, so
    /// names line up at 2.6em in both cases.
    /// </summary>
    private static string WagerRow(string name, bool wagered) => wagered
        ? $"<line-height=100%>{TvColours.CorrectMark}<pos=2.6em><noparse>{name}</noparse>"
        : $"<line-height=100%><alpha=#00>✔</alpha><pos=1.3em><color={TvColours.Muted}>…</color><pos=2.6em><color={TvColours.Muted}><noparse>{name}</noparse></color>";

    public void ShowFinalQuestion(string category, string question, float secondsToAnswer, string detail, IReadOnlyList<string> choices)
        => ShowQuestion($"{FinalHeader} · {category}", question, secondsToAnswer, detail, choices);

    /// <summary>
    /// For round 2 of 3, question 4 of 10 and multiplier 1.5, the header reads "Round 2/3 ·
    /// Question 4/10 · ×1.5".
    /// </summary>
    public void ShowQuestion(
        int round,
        int roundCount,
        int number,
        int countInRound,
        double multiplier,
        string question,
        float secondsToAnswer,
        string detail = null,
        IReadOnlyList<string> choices = null
    )
    {
        ShowQuestion(
            $"Round {round}/{roundCount} · Question {number}/{countInRound} · ×{Number(multiplier)}",
            question,
            secondsToAnswer,
            detail,
            choices);
    }

    /// <summary>
    /// Shorten cuts longer typed answers to 17 characters plus an ellipsis, 18 characters in all.
    /// </summary>
    private const int MaxTypedLength = 18;

    private void ShowQuestion(
        string header,
        string question,
        float secondsToAnswer,
        string detail,
        IReadOnlyList<string> choices
    )
    {
        var after = detail != null ? $"\n\n<size=60><noparse>{detail}</noparse></size>" : "";

        Show($"<noparse>{question}</noparse>{after}",
            TvScreen.Question,
            TextAlignmentOptions.Center,
            transition: true);

        // With choices, ShowTiles returns the bottom space the tiles take; otherwise the board's
        // default bottom space is used. The frame and the text's bottom margin both follow this
        // value.
        var inTiles = choices != null ? board.ShowTiles(choices) : TvBoard.BottomSpace;
        board.ShowFrame(QuestionTop, inTiles);
        gameText.margin = new Vector4(PanelPadding, 199, PanelPadding, inTiles - TextInset + PanelPadding);
        // Show turned auto-sizing off, so it is enabled again here after Show, letting long
        // questions shrink from 96 down to 54.
        gameText.fontSizeMin = QuestionMinSize;
        gameText.fontSizeMax = QuestionMaxSize;
        gameText.enableAutoSizing = true;

        headerText.text = header;
        headerText.gameObject.SetActive(true);

        timeToAnswer = secondsToAnswer;
        timerBar.SetActive(true);
        ShowTimer(secondsToAnswer);
    }

    public void ShowAnswered(IReadOnlyList<(string name, int seat, bool typed)> players)
        => board.ShowAnswered(players, "answered");

    public void ShowRoundIntro(int round, double multiplier) => ShowCard(
        $"<size=200><color={TvColours.Accent}>Round {round}</color></size>\n<size=110>{RoundIntro.Points(multiplier)}</size>");

    /// <summary>
    /// Show resets the scale to 1 and clears popStartedAt, so the pop has to be started after Show.
    /// </summary>
    private void ShowCard(string text)
    {
        Show(text, TvScreen.Card, TextAlignmentOptions.Center, transition: true);
        popStartedAt = Time.unscaledTime;
        gameText.rectTransform.localScale = Vector3.one * PopFrom;
    }

    /// <summary>
    /// Negative input counts as zero. With 20 seconds in all and 4.2 left, the fill is 0.21 wide,
    /// the colour is the hurry colour and the text shows "5" because it rounds up. The beat plays
    /// only when that text changes, so calling this every frame beats once per second.
    /// </summary>
    public void ShowTimer(float secondsLeft)
    {
        secondsLeft = Mathf.Max(0, secondsLeft);

        var rect = timerFill.rectTransform;
        rect.anchorMax = new Vector2(timeToAnswer > 0 ? secondsLeft / timeToAnswer : 0, rect.anchorMax.y);

        var nearlyUp = secondsLeft <= HurrySeconds;
        timerFill.color = nearlyUp ? TvColours.TimerNearlyUp : TvColours.TimerNormal;

        var text = Mathf.CeilToInt(secondsLeft).ToString();
        if (nearlyUp && secondsLeft > 0 && text != timerText.text)
            TvPop.Play(timerText, 0, BeatFrom, BeatSeconds);
        timerText.text = text;
    }

    /// <summary>
    /// A community room gets a single line that counts up from "0 of n got it right". Other rooms
    /// get one row per player, and those rows pop one after another, 0.07 s apart, after
    /// RevealRowsWait.
    /// </summary>
    public void ShowReveal(string question, string answer, IEnumerable<RevealLine> lines)
    {
        var all = lines.ToList();
        if (RoomMode.IsCommunity(all.Count))
        {
            ShowCount(RightOf(0, all.Count), ShowAnswer(question, answer), TextInset);

            countUp = (all.Count(l => l.Correct), all.Count, Time.unscaledTime);
            return;
        }

        var top = ShowAnswer(question, answer);

        ShowColumns(all.Select(l => (RevealRow(l), l.Name, l.Seat)), top, TextInset, ListSize);
        rowPop.Start(
            Enumerable.Range(0, all.Count).Select(RowAt),
            new RectTransform[0],
            RevealRowsWait,
            RevealRowStagger);
    }

    private static string RightOf(int right, int of) =>
        $"{TvNumbers.Steady(right, of)} of {of} got it right";

    // (correct, out of, when it started). null once it has finished.
    private (int, int, float)? countUp;

    /// <summary>
    /// Counting starts RevealRowsWait after the reveal and lasts CountUpSeconds. For 8 right
    /// answers, at 1.2 s the progress is 0.5, EaseOut gives 0.875 and the text shows 7. The tuple
    /// clears itself once progress reaches 1.
    /// </summary>
    private void TickCountUp()
    {
        if (!countUp.HasValue) return;

        var (right, of, since) = countUp.Value;
        var progress = Mathf.Clamp01((Time.unscaledTime - since - RevealRowsWait) / CountUpSeconds);
        leftColumn.text = RightOf(Mathf.RoundToInt(right * EaseOut(progress)), of);
        if (progress >= 1) countUp = null;
    }

    /// <summary>
    /// Cubic ease-out: 0 maps to 0, 1 to 1 and 0.5 to 0.875.
    /// </summary>
    public static float EaseOut(float t) => 1 - (1 - t) * (1 - t) * (1 - t);

    // Left column 0..(split-1), right column the rest — must mirror
    // ShowColumns' own Take/Skip, which is what actually drew them.
    private (TMP_Text column, TvBadgeList badges, int seat) RowAt(int index) =>
        index < leftRows ? (leftColumn, leftBadges, index) : (rightColumn, rightBadges, index - leftRows);

    /// <summary>
    /// Only the left column is used; it is stretched to full width and centred. The right column
    /// stays hidden from Show, and the left badges are cleared because the line names no player.
    /// </summary>
    private void ShowCount(string text, float top, float bottom)
    {
        leftColumn.rectTransform.anchorMax = Vector2.one;
        Place(leftColumn.rectTransform, new Vector2(TextInset, bottom), new Vector2(-TextInset, -top));
        leftColumn.alignment = TextAlignmentOptions.Center;
        leftColumn.fontSizeMax = CountSize;
        leftColumn.lineSpacing = 0;
        leftColumn.text = text;
        leftColumn.gameObject.SetActive(true);

        leftBadges.Show(Array.Empty<(string, int)>());
    }

    /// <summary>
    /// The answer is wrapped in the link TvGlow.Link, which answerGlow.Start finds in gameText. The
    /// return value is the top of the list under the framed text.
    /// </summary>
    private float ShowAnswer(string question, string answer, string after = "")
    {
        Show(
            $"<size=52><noparse>{question}</noparse></size>\n<size=96><color={TvColours.Accent}><link={TvGlow.Link}><noparse>{answer}</noparse></link></color></size>{after}",
            TvScreen.Reveal,
            TextAlignmentOptions.Top,
            124,
            true);
        headerText.gameObject.SetActive(true);

        var top = FrameAroundText(PanelTop);
        answerGlow.Start(gameText);
        return top;
    }

    /// <summary>
    /// ForceMeshUpdate makes textBounds measure the text just set rather than the previous one.
    /// With a top margin of 124 and text 200 tall, the frame height is 60 + 124 + 200 + 48 = 432,
    /// and the method returns 466.
    /// </summary>
    private float FrameAroundText(float top)
    {
        gameText.margin = new Vector4(PanelPadding, gameText.margin.y, PanelPadding, 0);
        gameText.ForceMeshUpdate();

        var height = TextInset + gameText.margin.y + gameText.textBounds.size.y + PanelTextGap;
        board.ShowFrameFromTop(top, height);
        return height + ListGap;
    }

    /// <summary>
    /// A null Typed means the player gave no answer and is shown as italic "no answer". Names and
    /// typed text are noparse so players cannot inject tags.
    /// </summary>
    private static string RevealRow(RevealLine line)
    {
        var mark = line.Correct ? TvColours.CorrectMark : TvColours.WrongMark;
        var typed = line.Typed == null ? "<i>no answer</i>" : $"<noparse>{Shorten(line.Typed)}</noparse>";
        return $"{mark} <noparse>{line.Name}</noparse>: {typed}";
    }

    private static string Shorten(string typed) =>
        typed.Length > MaxTypedLength ? typed.Substring(0, MaxTypedLength - 1) + "…" : typed;

    /// <summary>
    /// lines is cut to the rows RoomMode.TopShown keeps, while everyone keeps the full list for the
    /// rank moves. shownFrom marks which ranks GameOverReveal counts as shown; at 1 or below
    /// everything is shown. The winner banner, menu button, final answer and confetti appear only
    /// on a final board that is fully shown.
    /// </summary>
    public void ShowScoreboard(string title, IReadOnlyList<ScoreboardLine> lines, bool final, int shownFrom = 1, string answer = null, bool transition = true)
    {
        if (RoomMode.IsCommunity(lines.Count)) title += $" · Top {RoomMode.FocusedMaxPlayers} players";

        var everyone = lines;
        lines = RoomMode.TopShown(lines);

        var winners = lines.Where(l => l.Rank == 1).Select(l => $"<noparse>{l.Name}</noparse>")
            .ToList();
        var allShown = shownFrom <= 1;
        var winnerBanner = final && allShown && winners.Count > 0
            ? $"<size=110><color={TvColours.Accent}>{(winners.Count == 1 ? "Winner" : "Winners")}: {string.Join(" & ", winners)}!</color></size>"
            : "";

        Show(winnerBanner, final ? TvScreen.GameOver : TvScreen.Scoreboard, TextAlignmentOptions.Top, 124, transition);
        gameText.margin = new Vector4(PanelPadding, gameText.margin.y, PanelPadding, 0);
        board.ShowFrame(PanelTop, final ? ButtonSpace : TextInset);

        headerText.text = title;
        headerText.gameObject.SetActive(true);

        // Hidden rows get the name "?" and seat 0 for their badges.
        ShowColumns(
            lines.Select(l => GameOverReveal.IsShown(l.Rank, shownFrom)
                ? (ScoreboardRow(l), l.Name, l.Seat)
                : (HiddenRow(l), "?", 0)),
            final ? 330 : 190,
            final ? 230 : 90,
            ScoreboardSize,
            ScoreboardInset);

        mainMenuButton.SetActive(final && allShown);
        if (final && allShown && answer != null)
            ShowFinalAnswer(answer, lines.Count, title);

        // A final board shown without a transition is one step of a staged reveal. Only rows not
        // shown at lastShownFrom pop, and on the last step the banner and the answer pop with
        // them.
        if (final && !transition)
            rowPop.Start(NewlyShown(lines, shownFrom), allShown ? new[] { gameText.rectTransform, finalAnswerText.rectTransform } : new RectTransform[0], 0f, 0f);

        if (!final) StartMoves(everyone, lines);

        if (final && allShown) confetti.Start();
        // This must come after NewlyShown has read the previous value.
        lastShownFrom = shownFrom;
    }

    private int lastShownFrom;

    /// <summary>
    /// Each player's total before this round is Total minus RoundScore. ScoreboardMoves turns those
    /// totals into each shown row's old place, plus the rows that dropped off the shown list, so
    /// scoreboardMotion can slide every row from its old place.
    /// </summary>
    private void StartMoves(IReadOnlyList<ScoreboardLine> everyone, IReadOnlyList<ScoreboardLine> shown)
    {
        var totalsBefore = everyone.Select(l => l.Total - l.RoundScore).ToList();
        var froms = ScoreboardMoves.From(totalsBefore, shown.Count);

        scoreboardMotion.Start(
            shown.Select((line, i) => Moving(line, froms[i], shown.Count)),
            ScoreboardMoves.Fallen(totalsBefore, shown.Count)
                .Select(f => Moving(everyone[f.Row], f.OldPlace, shown.Count)));
    }

    /// <summary>
    /// While a row moves, its label shows the old place (from + 1) and switches to the real rank
    /// once it has arrived. A negative from shows the real rank at once. The place is padded to at
    /// least from + 1 or the board's row count.
    /// </summary>
    private static TvScoreboardMotion.Row Moving(ScoreboardLine line, int from, int boardRows) => new(
        from,
        line.Total - line.RoundScore,
        line.Total,
        line.Name,
        line.Seat,
        (total, arrived) => MovingRow(line, total, arrived || from < 0 ? line.Rank : from + 1, Math.Max(from + 1, boardRows)));

    /// <summary>
    /// RowAt maps indices using the leftRows set by the ShowColumns call just before, so this must
    /// run after it.
    /// </summary>
    private IEnumerable<(TMP_Text column, TvBadgeList badges, int seat)> NewlyShown(
        IReadOnlyList<ScoreboardLine> lines,
        int shownFrom)
        => lines.Select((line, i) => (line, i))
            .Where(r => GameOverReveal.IsShown(r.line.Rank, shownFrom) && !GameOverReveal.IsShown(r.line.Rank, lastShownFrom))
            .Select(r => RowAt(r.i));

    /// <summary>
    /// With more rows than one column holds, the answer is shortened and appended to the header.
    /// Otherwise it gets its own text at the same top (330) and bottom (230) as the final columns.
    /// </summary>
    private void ShowFinalAnswer(string answer, int rows, string title)
    {
        if (rows > TvColumns.RowsPerColumn)
        {
            headerText.text = $"{title} · The answer was <noparse>{Shorten(answer)}</noparse>";
            return;
        }

        Place(finalAnswerText.rectTransform, new Vector2(20, 230), new Vector2(-110, -330));
        finalAnswerText.text = $"<size=60%>The answer was</size>\n<color={TvColours.Accent}><noparse>{answer}</noparse></color>";
        finalAnswerText.gameObject.SetActive(true);
    }

    private static string HiddenRow(ScoreboardLine line)
        => $"<color={TvColours.Muted}>{line.Rank}. ?</color>";

    private static string ScoreboardRow(ScoreboardLine line)
        => Row(line, line.Rank.ToString(), line.Total.ToString(), line.Rank);

    /// <summary>
    /// Here delta holds the previous total. Both numbers are drawn with TvNumbers.Steady, each with
    /// the larger of its start and end value as the second argument.
    /// </summary>
    private static string MovingRow(ScoreboardLine line, int total, int rank, int widestRank)
    {
        var delta = line.Total - line.RoundScore;
        return Row(
            line,
            TvNumbers.Steady(rank, Math.Max(widestRank, line.Rank)),
            TvNumbers.Steady(total, Math.Max(delta, line.Total)),
            rank);
    }

    /// <summary>
    /// A negative round score uses a true minus sign. The accent colour goes to the first three
    /// places of the rank passed in, so a moving row is coloured by its displayed place.
    /// </summary>
    private static string Row(ScoreboardLine line, string place, string total, int rank)
    {
        var delta = line.RoundScore < 0 ? $"−{-line.RoundScore}" : $"+{line.RoundScore}";
        var row = $"{place}. <noparse>{line.Name}</noparse>  {total}  <size=40><color={TvColours.Muted}>{delta} this round</color></size>";
        return rank <= 3 ? $"<color={TvColours.Accent}>{row}</color>" : row;
    }

    /// <summary>
    /// The left column's right anchor is set to the right column's left anchor, with 20 units on
    /// each side of that split. Copying the right column's alignment undoes the centring ShowCount
    /// applies.
    /// </summary>
    private void ShowColumns(IEnumerable<(string row, string name, int seat)> rows, float top, float bottom, float size = ListSize, float inset = TextInset)
    {
        var all = rows.ToList();

        leftColumn.alignment = rightColumn.alignment;
        leftColumn.rectTransform.anchorMax = new Vector2(rightColumn.rectTransform.anchorMin.x, 1);
        Place(leftColumn.rectTransform, new Vector2(inset, bottom), new Vector2(-20, -top));
        Place(rightColumn.rectTransform, new Vector2(20, bottom), new Vector2(-inset, -top));

        leftColumn.fontSizeMax = rightColumn.fontSizeMax = size;
        leftColumn.gameObject.SetActive(true);
        rightColumn.gameObject.SetActive(true);

        // TvColumns.Fill decides the split and returns the left count. The badges below follow it
        // with the same Take and Skip, and RowAt must match that split.
        leftRows = TvColumns.Fill(leftColumn, rightColumn, all.Select(r => TvBadgeList.RowIndent + r.row));

        leftBadges.Show(all.Take(leftRows)
            .Select(r => (r.name, r.seat))
            .ToList());
        rightBadges.Show(all.Skip(leftRows)
            .Select(r => (r.name, r.seat))
            .ToList());
    }

    private static void Place(RectTransform column, Vector2 offsetMin, Vector2 offsetMax)
    {
        column.offsetMin = offsetMin;
        column.offsetMax = offsetMax;
    }

    public void ShowMessage(string message)
        => Show(message, TvScreen.Card, TextAlignmentOptions.TopLeft, transition: true);

    /// <summary>
    /// Only the game panel is hidden; the lobby is left as it is.
    /// </summary>
    public void Hide()
    {
        gamePanel.SetActive(false);
        subtitles.InCorner(false);
    }

    private bool reconnecting;

    /// <summary>
    /// The stored text is redrawn only while the panel is visible; otherwise the flag takes effect
    /// at the next Show.
    /// </summary>
    public void SetReconnecting(bool on)
    {
        reconnecting = on;
        if (gamePanel.activeSelf)
            SetText(shownText, shownAlignment);
    }

    /// <summary>
    /// top becomes the text's top margin, and the other margins are zeroed.
    /// </summary>
    private void Show(
        string text,
        TvScreen screen,
        TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft,
        float top = 0,
        bool transition = true
    )
    {
        // Clears every animation first, so nothing left over from the previous screen keeps
        // writing to the shared text objects, for example the count-up writing into the left
        // column.
        popStartedAt = null;
        rowPop.Stop();
        answerGlow.Stop();
        countUp = null;
        scoreboardMotion.Stop();
        confetti.Stop();
        board.Hide();
        gameText.enableAutoSizing = false;
        gameText.rectTransform.localScale = Vector3.one;

        lobbyPanel.SetActive(false);
        gamePanel.SetActive(true);
        mainMenuButton.SetActive(false);
        headerText.gameObject.SetActive(false);
        timerBar.SetActive(false);
        leftColumn.gameObject.SetActive(false);
        rightColumn.gameObject.SetActive(false);
        finalAnswerText.gameObject.SetActive(false);

        gameText.margin = new Vector4(0, top, 0, 0);

        SetText(text, alignment);

        if (transition)
            motion.Play(transitions.For(screen));

        // The subtitles move to the corner only on scoreboard and game-over screens.
        subtitles.InCorner(screen is TvScreen.Scoreboard or TvScreen.GameOver);
    }

    /// <summary>
    /// The text is stored without the reconnect banner, so turning reconnecting on and off never
    /// stacks banners.
    /// </summary>
    private void SetText(string text, TextAlignmentOptions alignment)
    {
        shownText = text;
        shownAlignment = alignment;
        gameText.alignment = alignment;
        gameText.text = reconnecting ? $"<color={TvColours.Accent}>Lost the server — reconnecting…</color>\n\n{text}" : text;
    }

    private string shownText = "";
    private TextAlignmentOptions shownAlignment;

    public struct FinalLine
    {
        public string Name;
        public int Seat;
        public string Typed;
        public bool Correct;
        public int Wager;
        public int Before;
        public int After;
    }

    public struct RevealLine
    {
        public string Name;
        public int Seat;
        public string Typed;
        public bool Correct;
    }

    /// <summary>
    /// Total already includes RoundScore; the total before this round is Total minus RoundScore.
    /// </summary>
    public struct ScoreboardLine
    {
        public int Rank;
        public string Name;
        public int Seat;
        public int Total;
        public int RoundScore;
    }
}
