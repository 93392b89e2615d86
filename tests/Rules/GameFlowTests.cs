/*
 * Runs the game state machine, lobby seating, ranking, scoreboard movement, the game-over reveal,
 * final-round wagers and host commentary through their rules. Game paths are strings of short
 * state names built by PlayOut, which answers each question state with RevealAnswers and every
 * other state with Continue until the game ends or never starts. Some tests subscribe to
 * StateChanged to check the order of updates and that refused moves raise no event. The commentary
 * tests use a Random subclass with fixed results, so the clip chosen is always the same.
 */
namespace Tests.Rules;

public class GameFlowTests
{
    static string[] L(string s) => string.IsNullOrEmpty(s) ? [] : s.Split('|');

    /// <summary>
    /// Every state PlayOut can reach needs an entry here, or the lookup throws.
    /// </summary>
    static readonly Dictionary<GameState, string> Short = new()
    {
        [GameState.Lobby] = "L", [GameState.RoundIntro] = "RI", [GameState.Question] = "Q", [GameState.Reveal] = "R",
        [GameState.Scoreboard] = "S", [GameState.FinalIntro] = "FI", [GameState.FinalWager] = "FW",
        [GameState.FinalQuestion] = "FQ", [GameState.FinalReveal] = "FR", [GameState.GameOver] = "GO",
    };

    // Plays on to game over, revealing each question and continuing everything else.
    static string PlayOut(GameStateMachine game)
    {
        // Only Question states carry the index, so a path reads "Q0 R Q1".
        string Here() => Short[game.State] + (game.State == GameState.Question ? game.QuestionIndex : "");
        var path = new List<string> { Here() };
        // The 100-step cap ends the loop if the machine never reaches GameOver; Lobby stops it at
        // once when Resume was refused.
        for (var i = 0; i < 100 && game.State is not (GameState.GameOver or GameState.Lobby); i++)
        {
            // Each move must be accepted, so a path that depends on a refused move fails here
            // instead of repeating a state.
            Assert.True(game.State is GameState.Question or GameState.FinalQuestion ? game.RevealAnswers() : game.Continue());
            path.Add(Here());
        }
        return string.Join(" ", path);
    }

    /// <summary>
    /// Three questions at two per round make two rounds, the second holding only Q2, so a
    /// scoreboard follows that single question. With a final, the last scoreboard leads to the
    /// final's intro; without one, straight to game over.
    /// </summary>
    [Theory]
    [InlineData(3, 2, true, "RI Q0 R Q1 R S RI Q2 R S FI FW FQ FR GO")]   // the short last round ends on the last question
    [InlineData(2, 2, false, "RI Q0 R Q1 R S GO")]
    public void A_game_goes_through_its_rounds_to_the_final_or_game_over(int questions, int perRound, bool final, string path)
    {
        var game = new GameStateMachine();
        Assert.True(game.StartGame(questions, perRound, final));
        Assert.Equal(path, PlayOut(game));
    }

    [Fact]
    public void Rounds_are_counted_rounding_up()
    {
        // 10 questions at 4 per round need 3 rounds: 10 / 4 = 2.5, rounded up.
        var game = new GameStateMachine();
        game.StartGame(10, 4);
        Assert.Equal(3, game.RoundCount);
    }

    [Fact]
    public void The_question_index_moves_before_the_change_is_told()
    {
        // After StartGame the machine is at RoundIntro; Continue opens Q0, and RevealAnswers moves
        // to Reveal.
        var game = new GameStateMachine();
        game.StartGame(4, 2);
        game.Continue();
        game.RevealAnswers();
        var seen = new List<(GameState, GameState, int)>();
        game.StateChanged += (from, to) => seen.Add((from, to, game.QuestionIndex));
        // The handler reads QuestionIndex during the event, which proves the index already reads 1
        // when Reveal turns to Question.
        game.Continue();
        Assert.Equal([(GameState.Reveal, GameState.Question, 1)], seen);
    }

    [Fact]
    public void Moves_from_the_wrong_state_are_refused_and_tell_nobody()
    {
        // A new machine sits in Lobby, where only StartGame or Resume can move it.
        var game = new GameStateMachine();
        var changes = 0;
        game.StateChanged += (_, _) => changes++;
        Assert.False(game.Continue());
        Assert.False(game.RevealAnswers());
        Assert.False(game.PlayAgain(3, 2));
        // Zero questions, or zero questions per round, are refused.
        Assert.False(game.StartGame(0, 2));
        Assert.False(game.StartGame(3, 0));
        Assert.Equal(0, changes);
        game.StartGame(3, 2);
        game.Continue();
        Assert.False(game.Continue());          // a question leaves only by its reveal
        Assert.False(game.StartGame(3, 2));
        Assert.False(game.Resume(3, 2, 1, false));
        // The two changes are Lobby to RoundIntro and RoundIntro to Question.
        Assert.Equal((GameState.Question, 2), (game.State, changes));
    }

    [Fact]
    public void Play_again_starts_over_from_game_over()
    {
        var game = new GameStateMachine();
        // One question and no final: the path ends at GameOver, the only state from which
        // PlayAgain is accepted.
        game.StartGame(1, 2, false);
        PlayOut(game);
        Assert.True(game.PlayAgain(4, 2, true));
        Assert.Equal((GameState.RoundIntro, 0, 4, true), (game.State, game.QuestionIndex, game.QuestionCount, game.HasFinal));
    }

    /// <summary>
    /// Resume(6, 2, index, atFinal, final) enters straight at the question with no round intro; Q3
    /// is the second question of round 1, so a scoreboard follows it. With atFinal it starts at the
    /// final's intro. An index outside 0 to 5 is refused, and the machine stays in Lobby.
    /// </summary>
    [Theory]
    [InlineData(3, false, true, "Q3 R S RI Q4 R Q5 R S FI FW FQ FR GO")]
    [InlineData(3, true, true, "FI FW FQ FR GO")]
    [InlineData(5, false, false, "Q5 R S GO")]
    [InlineData(6, false, true, "L")]    // past the last question
    [InlineData(-1, false, true, "L")]
    public void A_saved_game_resumes_at_its_question_or_the_finals_intro(int index, bool atFinal, bool final, string path)
    {
        var game = new GameStateMachine();
        Assert.Equal(path != "L", game.Resume(6, 2, index, atFinal, final));
        Assert.Equal(path, PlayOut(game));
    }

    [Fact]
    public void A_resumed_game_knows_its_round()
    {
        var game = new GameStateMachine();
        // Round and QuestionInRound count from zero: question 3 at two per round is the second
        // question of round 1.
        game.Resume(6, 2, 3, false);
        Assert.Equal((1, 1), (game.Round, game.QuestionInRound));
    }

    /// <summary>
    /// Seats go a 0, b 1, c 2, d 3. Removing c frees seat 2, which e takes, while Members keeps
    /// join order a, b, d, e.
    /// </summary>
    [Fact]
    public void Joiners_take_the_lowest_free_seat_and_nobody_shifts()
    {
        var lobby = new Lobby();
        foreach (var id in new[] { "a", "b", "c", "d" }) lobby.Join(id, id.ToUpper());
        lobby.Remove("c");
        lobby.Join("e", "E");
        Assert.Equal([0, 1, 3, 2], lobby.Members.Select(m => lobby.SeatOf(m.Id)));
    }

    /// <summary>
    /// Vip goes to the earliest-joined connected member, but does not move back when an earlier
    /// member reconnects.
    /// </summary>
    [Fact]
    public void The_vip_is_the_earliest_connected_member_and_keeps_the_role_while_connected()
    {
        var lobby = new Lobby();
        lobby.Join("a", "A");
        lobby.Join("b", "B");
        lobby.Join("c", "C");
        Assert.Equal("a", lobby.Vip);
        lobby.Disconnect("a");
        Assert.Equal("b", lobby.Vip);
        lobby.Reconnect("a");
        Assert.Equal("b", lobby.Vip);           // a connected VIP keeps it
        lobby.Remove("b");
        Assert.Equal("a", lobby.Vip);
        lobby.Disconnect("c");
        lobby.Disconnect("a");
        Assert.Equal("a", lobby.Vip);           // nobody connected: as it was
        lobby.Remove("a");
        Assert.Null(lobby.Vip);                 // never someone gone
        lobby.Reconnect("c");
        Assert.Equal("c", lobby.Vip);
    }

    /// <summary>
    /// The argument is the minimum player count. Disconnected members still count toward it but
    /// block the start, until the room has 17 members, when a drop no longer blocks.
    /// </summary>
    [Theory]
    [InlineData(1, 0, "Waiting for at least 2 players")]
    [InlineData(2, 1, "Waiting for everyone to reconnect")]   // the dropped count toward the minimum
    [InlineData(2, 0, null)]
    [InlineData(16, 1, "Waiting for everyone to reconnect")]
    [InlineData(17, 1, null)]                                 // a community room doesn't wait
    public void The_start_waits_for_enough_players_all_connected(int members, int dropped, string blocked)
    {
        var lobby = new Lobby();
        for (var i = 0; i < members; i++) lobby.Join("p" + i, "P");
        for (var i = 0; i < dropped; i++) lobby.Disconnect("p" + i);
        Assert.Equal(blocked, lobby.StartBlockedBy(2));
    }

    /// <summary>
    /// Ranking gives tied scores the same place. b and c tie at 10 and share place 1, in join
    /// order; a takes place 3 because two are ahead, and d takes place 4.
    /// </summary>
    [Theory]
    [InlineData("a:5|b:10|c:10|d:2", "b1|c1|a3|d4")]
    [InlineData("", "")]
    public void Ties_share_a_place_the_next_counts_past_and_join_order_breaks_them(string scores, string places)
    {
        var items = L(scores).Select(s => (Name: s.Split(':')[0], Score: int.Parse(s.Split(':')[1])));
        Assert.Equal(L(places), Ranking.Rank(items, i => i.Score).Select(r => r.Item.Name + r.Place));
    }

    /// <summary>
    /// Totals are the earlier scores of the rows in their new order, and a row's old place is its
    /// total's rank among all totals, highest first. In 5, 10, 20 with two rows shown, row 0 was
    /// third, outside the shown rows, so it comes from beneath (-1). Row 1 was second. Row 2 was
    /// first but is no longer shown, so it is listed as fallen from place 0.
    /// </summary>
    [Theory]
    [InlineData("5|10", 2, "1|0", "")]
    [InlineData("5|10|20", 2, "-1|1", "2:0")]   // row 2 fell from the top, row 0 climbs from beneath
    [InlineData("20|10|5", 2, "0|1", "")]
    public void Scoreboard_rows_come_from_their_old_place_or_from_beneath(string before, int shown, string from, string fallen)
    {
        var totals = L(before).Select(int.Parse).ToList();
        Assert.Equal(L(from).Select(int.Parse), ScoreboardMoves.From(totals, shown));
        Assert.Equal(L(fallen), ScoreboardMoves.Fallen(totals, shown).Select(f => $"{f.Row}:{f.OldPlace}"));
    }

    /// <summary>
    /// Each step is the lowest rank shown so far. For ranks 1, 2, 2, 5 the first step, 6, shows
    /// nobody; step 4 shows everyone ranked 4th or lower at once; then 2 and 1 follow. Step 3 is
    /// skipped because nobody holds rank 3.
    /// </summary>
    [Theory]
    [InlineData("1|2|2|5", "6|4|2|1")]
    [InlineData("1|2|3", "4|3|2|1")]
    [InlineData("1|4", "5|4|1")]
    [InlineData("", "1|1")]
    public void Game_over_reveals_from_the_bottom_and_one_rank_at_a_time_from_third(string ranks, string steps) =>
        Assert.Equal(L(steps).Select(int.Parse), GameOverReveal.Steps(L(ranks).Select(int.Parse)));

    /// <summary>
    /// A rank is shown once it is at or past the current step, that is, rank &gt;= from.
    /// </summary>
    [Theory]
    [InlineData(3, 3, true)]
    [InlineData(2, 3, false)]
    public void A_rank_shows_once_the_reveal_reaches_it(int rank, int from, bool shown) =>
        Assert.Equal(shown, GameOverReveal.IsShown(rank, from));

    /// <summary>
    /// Clamp keeps the wager between 0 and the score, so a negative score allows no wager at all.
    /// </summary>
    [Theory]
    [InlineData(-5, 100, 0)]
    [InlineData(150, 100, 100)]
    [InlineData(50, 100, 50)]
    [InlineData(10, -20, 0)]   // nothing to wager below zero
    public void A_wager_is_kept_between_zero_and_the_score(int wager, int score, int kept) =>
        Assert.Equal(kept, FinalRound.Clamp(wager, score));

    /// <summary>
    /// Settle adds or subtracts the wager as given: 10 - 50 = -40.
    /// </summary>
    [Theory]
    [InlineData(100, 50, true, 150)]
    [InlineData(10, 50, false, -40)]   // as given, unclamped
    public void A_wager_settles_up_when_right_and_down_when_wrong(int score, int wager, bool right, int after) =>
        Assert.Equal(after, FinalRound.Settle(score, wager, right));

    /// <summary>
    /// Players go lowest score first; ties keep their input order, so a comes before c at 30.
    /// </summary>
    [Fact]
    public void The_final_reveals_the_lowest_score_first() =>
        Assert.Equal(["b", "a", "c"], FinalRound.RevealOrder([("a", 30), ("b", 10), ("c", 30)], p => p.Item2).Select(p => p.Item1));

    /// <summary>
    /// As the rows show, a lone player who is right earns no moment, but a lone player who is wrong
    /// earns NoneRight. One right out of two earns nothing, one out of three earns OneRight, and
    /// nobody playing earns nothing.
    /// </summary>
    [Theory]
    [InlineData(2, 2, HostCommentary.AllRight)]
    [InlineData(1, 1, null)]
    [InlineData(3, 1, HostCommentary.OneRight)]
    [InlineData(2, 1, null)]
    [InlineData(1, 0, HostCommentary.NoneRight)]
    [InlineData(0, 0, null)]
    public void A_reveal_earns_a_moment_by_how_many_were_right(int players, int right, string moment) =>
        Assert.Equal(moment, HostCommentary.AfterReveal(players, right));

    /// <summary>
    /// The leaders argument names those at the top of the previous scoreboard; an empty list means
    /// there was no earlier board, so nobody counts as a new leader. A tie at the top beats a new
    /// leader, at least double the runner-up's score is a runaway, and a tie at zero, a one-player
    /// board or an empty board earns nothing.
    /// </summary>
    [Theory]
    [InlineData("a:40|b:30", "a", HostCommentary.CloseRace)]
    [InlineData("a:60|b:30", "a", HostCommentary.Runaway)]
    [InlineData("a:60|b:35", "a", null)]
    [InlineData("a:100|b:60", "a", null)]         // far ahead but not double
    [InlineData("a:50|b:50|c:10", "c", HostCommentary.Tie)]   // a tie outranks a new leader
    [InlineData("a:50|b:10", "b", HostCommentary.NewLeader)]
    [InlineData("a:50|b:45", "", HostCommentary.CloseRace)]   // the first scoreboard has no new leader
    [InlineData("a:0|b:0", "", null)]
    [InlineData("a:50", "a", null)]
    [InlineData("", "", null)]
    public void A_scoreboard_earns_a_moment_by_the_race_at_the_top(string scores, string leaders, string moment)
    {
        var s = L(scores).ToDictionary(x => x.Split(':')[0], x => int.Parse(x.Split(':')[1]));
        Assert.Equal(moment, HostCommentary.OnScoreboard(s, L(leaders)));
    }

    /// <summary>
    /// NextDouble returns the given roll and Next always returns 0, so whenever a clip is said it
    /// is the first, numbered 1.
    /// </summary>
    sealed class Fixed(double next) : Random
    {
        public override double NextDouble() => next;
        public override int Next(int maxValue) => 0;
    }

    /// <summary>
    /// Parses "name:count" pairs into the number of clips each moment has.
    /// </summary>
    static Dictionary<string, int> Counts(string s) => L(s).ToDictionary(x => x.Split(':')[0], x => int.Parse(x.Split(':')[1]));

    /// <summary>
    /// Clips are named moment-number. With an edition, its prefixed clips are used in place of the
    /// plain ones. A roll of 0.1 skips "tie" but not "before-final" or "game-start"; a moment with
    /// no clips, or a null moment, gives null.
    /// </summary>
    [Theory]
    [InlineData("", "tie:1", "tie", 0.1, null)]                  // skipped a quarter of the time
    [InlineData("", "tie:1", "tie", 0.5, "tie-1")]
    [InlineData("", "before-final:1", "before-final", 0.1, "before-final-1")]
    [InlineData("", "game-start:1", "game-start", 0.1, "game-start-1")]
    [InlineData("us", "game-start:1|us-game-start:1", "game-start", 0.5, "us-game-start-1")]
    [InlineData("us", "us-tie:1", "tie", 0.5, "us-tie-1")]
    [InlineData("", "tie:1", "lobby", 0.5, null)]
    [InlineData("", "tie:1", null, 0.5, null)]
    public void The_host_picks_a_clip_for_a_moment(string edition, string counts, string moment, double roll, string clip) =>
        Assert.Equal(clip, new HostCommentary(Counts(counts), new Fixed(roll), edition).Pick(moment));

    [Fact]
    public void Each_clip_is_said_once_a_game()
    {
        // A seeded Random picks between the two game-start clips, so their order is not fixed,
        // hence the sort.
        var host = new HostCommentary(Counts("game-start:2"), new Random(1));
        var said = new[] { host.Pick("game-start"), host.Pick("game-start") };
        Assert.Equal(["game-start-1", "game-start-2"], said.Order());
        // Both clips have been said, so a third pick finds none left.
        Assert.Null(host.Pick("game-start"));
        // NewGame makes every clip available again.
        host.NewGame();
        Assert.NotNull(host.Pick("game-start"));
    }
}
