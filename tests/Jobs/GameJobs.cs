/*
 * Plays whole games against a Tv whose settings files each test may edit in a folder hook before
 * launch. Phones join, send answers, wagers and commands, then read their screen back as JSON.
 * Time moves only through Wait, Frames or Until, which takes a description of what it waits for.
 * Asserts made straight after a Send still see its effect, so a phone's last answer moves the game
 * on at once. The TV is read through Show, Text and Named, and the phones through Screen; the two
 * helpers dig a total and a screen's data out of that JSON.
 */
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Jobs;

/// <summary>The jobs of a game under way: play, the Final, game over, resume, a lost connection, what is kept and said.</summary>
public class GameJobs
{
    /// <summary>
    /// Searches the tally lines one phone sees for the other phone's playerId; First throws when
    /// that player has no line, so a missing player fails the test rather than reading as zero.
    /// </summary>
    static int Total(Phone phone, Phone of) => phone.Screen().GetProperty("tally").GetProperty("lines").EnumerateArray()
        .First(l => l.GetProperty("playerId").GetString() == of.Id).GetProperty("total").GetInt32();

    /// <summary>
    /// The data object of the phone's current screen, where its message, correct flag, wager max
    /// and secondsLeft are read.
    /// </summary>
    static JsonElement Data(Phone phone) => phone.Screen().GetProperty("data");

    [Fact]
    public void Job05_AGame_QuestionsAnswersRevealsScoresAndHost()
    {
        // Two questions a round and no Final; the round count is left as the folder has it, which
        // the header shows as 2.
        using var tv = new Tv(folder =>
        {
            Tv.Setting(folder, "gameoptions.json", "questions-per-round", 2);
            Tv.Setting(folder, "gameoptions.json", "final-question", false);
        });
        tv.CreateLobby();
        var ann = tv.Join("Ann");
        // A lone player's start is ignored: after Wait(1) the TV is still in the lobby, and only
        // the second join lets the same start go through.
        ann.Send("start");
        tv.Wait(1);
        Assert.Equal(GameState.Lobby, tv.State);
        var bob = tv.Join("Bob");
        ann.Send("start");
        tv.Until(() => tv.State == GameState.RoundIntro, "the round intro");
        // The subtitle may be any of the game-start lines in the folder's host-lines.json, so the
        // test accepts any one of them.
        var lines = JsonSerializer.Deserialize<Dictionary<string, string[]>>(
            File.ReadAllText(Path.Combine(tv.Folder, "Resources", "Host", "host-lines.json")))["game-start"];
        Assert.Contains(tv.Text("SubtitleText"), lines);
        Assert.True(tv.Named("SubtitleText").activeInHierarchy);

        tv.Until(() => tv.State == GameState.Question, "the first question");
        Assert.Contains("Round 1/2 · Question 1/2 · ×1", tv.Show());
        // Eight frames take the shown clock from 20 to 18, which ties this check to the Tv's
        // default frame step.
        Assert.Equal("20", tv.Text("TimerText"));
        tv.Frames(8);
        Assert.Equal("18", tv.Text("TimerText"));
        Assert.Equal("Question", bob.Screen().GetProperty("screen").GetString());
        // FakeRightReply gives a reply the game marks right; Ann's answer only locks in, and the
        // question stays open until Bob has answered too.
        ann.Send("answer", tv.Game.FakeRightReply());
        Assert.Equal("Answer locked in", Data(ann).GetProperty("message").GetString());
        Assert.Equal(GameState.Question, tv.State);
        bob.Send("answer", tv.Game.FakeWrongReply());
        // The last outstanding answer reaches the reveal with no frames run in between.
        Assert.Equal(GameState.Reveal, tv.State);
        Assert.Contains("✔ Ann", tv.Show());
        Assert.Contains("✘ Bob", tv.Show());
        Assert.True(Data(ann).GetProperty("correct").GetBoolean());
        Assert.False(Data(bob).GetProperty("correct").GetBoolean());

        // The second question runs out of time.
        tv.Until(() => tv.State == GameState.Scoreboard, "the scoreboard");
        Assert.Contains("HeaderText: Scores after Round 1", tv.Show());
        // Ann's round-one total as Bob's phone shows it, kept to measure what round two adds.
        var first = Total(bob, ann);
        Assert.InRange(first, 101, 150); // 100 for a right answer, and a speed bonus of up to 50
        Assert.Equal(0, Total(bob, bob));

        tv.Until(() => tv.State == GameState.Question, "round 2");
        // The ×2 in the header is round two's multiplier, which the doubled gain below bears out.
        Assert.Contains("×2", tv.Text("HeaderText"));
        // Answer is given the phones and a rule by index; here only index 0, Ann, is made right.
        tv.Answer([ann, bob], i => i == 0);
        tv.Until(() => tv.State == GameState.Scoreboard, "the scoreboard");
        // Doubling 100 plus a bonus of up to 50 gives 200 to 300; a bonus of 30, for instance,
        // adds 260.
        Assert.InRange(Total(bob, ann) - first, 201, 300); // twice as much in round 2
    }

    [Fact]
    public void Job06_TheFinal_WagersQuestionAndSettling()
    {
        // One round of two questions with the Final left as the folder sets it, so the game goes
        // from round one straight into the Final's intro.
        using var tv = new Tv(folder =>
        {
            Tv.Setting(folder, "gameoptions.json", "number-of-rounds", 1);
            Tv.Setting(folder, "gameoptions.json", "questions-per-round", 2);
        });
        var phones = tv.Play("Ann", "Bob");
        var (ann, bob) = (phones[0], phones[1]);
        // Ann is made right and Bob wrong, so Ann reaches the Final with points and Bob with none.
        tv.Answer(phones, i => i == 0);
        tv.Until(() => tv.State == GameState.FinalIntro, "the Final's intro");
        Assert.Contains("Final Question", tv.Text("GameText"));
        // Ann's score before the Final is both her wager cap and the base of the result message.
        var score = Total(ann, ann);

        tv.Until(() => tv.State == GameState.FinalWager, "the wagers");
        Assert.Contains("Place your wagers!", tv.Text("GameText"));
        var wager = ann.Screen();
        Assert.Equal("Wager", wager.GetProperty("screen").GetString());
        // The wager cap is exactly the player's score, while a player on zero gets a message in
        // place of a wager.
        Assert.Equal(score, wager.GetProperty("data").GetProperty("max").GetInt32());
        Assert.StartsWith("You have no points to wager", Data(bob).GetProperty("message").GetString());
        // Ann stakes 50; a right answer adds it, so a score of 130 would read +50 → 180.
        ann.Send("wager", "50");

        tv.Until(() => tv.State == GameState.FinalQuestion, "the final question");
        Assert.Contains("Final Question · ", tv.Text("HeaderText"));
        // Bob, who has nothing to stake, only needs the ✘ Wrong start, with no amount checked.
        tv.Answer(phones, i => i == 0);
        Assert.Equal($"✔ Right! +50 → {score + 50}", Data(ann).GetProperty("message").GetString());
        Assert.StartsWith("✘ Wrong", Data(bob).GetProperty("message").GetString());
    }

    [Fact]
    public void Job07_GameOver_StagedRevealWinnersAnswerConfettiAndPlayAgain()
    {
        // Short turns the Final off and this later call turns it back on, so the later Setting
        // must overwrite the earlier value.
        using var tv = new Tv(folder =>
        {
            MenuJobs.Short(folder);
            Tv.Setting(folder, "gameoptions.json", "final-question", true);
        });
        var phones = tv.Play("Ann", "Bob");
        tv.Answer(phones, i => i == 0);
        tv.Until(() => tv.State == GameState.GameOver, "game over");
        // Game over reveals in stages: first place shows as 1. ? with no winner yet, and the
        // winner and the answer appear only after more frames.
        Assert.Contains("1. ?", tv.Show());
        Assert.DoesNotContain("Winner", tv.Show());
        tv.Until(() => tv.Show().Contains("Winner: Ann!"), "the winner");
        Assert.Contains("The answer was", tv.Show());
        // Confetti is looked for by name among every Image in the scene rather than through Named.
        tv.Until(() => UnityEngine.Object.FindObjectsByType<Image>(FindObjectsSortMode.None).Any(i => i.name == "Confetti"), "confetti");
        // A phone's playAgain goes straight into a new round intro without passing the lobby.
        phones[0].Send("playAgain");
        tv.Until(() => tv.State == GameState.RoundIntro, "a new game");
    }

    [Fact]
    public void Job09_Resume_AfterARestart_AtTheSameQuestionWithScores()
    {
        using var tv = new Tv();
        var phones = tv.Play("Ann", "Bob");
        // The room code is read before the restart, since the menu's resume offer must name the
        // same room.
        var code = tv.Find<HubClient>().RoomCode;
        tv.Answer(phones, i => i == 0);
        tv.Until(() => tv.State == GameState.Question, "the second question");
        // Kept to prove the resumed game returns to this very question rather than drawing a new
        // one.
        var question = tv.Game.CurrentQuestion.Id;

        // Restart brings the TV back on the same folder, which is where the saved game lies and is
        // offered from.
        tv.Restart();
        Assert.Contains($"Resume game in room {code}", tv.Show());
        tv.Do("click ResumeButton");
        tv.Until(() => tv.State == GameState.Question, "the resumed question");
        Assert.Equal(question, tv.Game.CurrentQuestion.Id);
        // Question 2/3 comes from the default of three questions a round; the resumed game keeps
        // its place.
        Assert.Contains("Question 2/3", tv.Show());
        // Scores come back too: Ann's first-question points, 101 to 150, are still in Bob's tally.
        Assert.InRange(Total(phones[1], phones[0]), 101, 150);
        phones[0].Send("answer", tv.Game.FakeRightReply());
        // The old phones still count after the resume: Ann's answer is taken and shown as one of
        // two.
        Assert.Contains("1 of 2 answered", tv.Show());
    }

    [Fact]
    public void Job09_Resume_TheRoomIsGone_RefusedWithANotice()
    {
        using var tv = new Tv();
        tv.Play("Ann", "Bob");
        // Stopping and restarting the hub at the same address leaves the saved room gone by the
        // time Resume is pressed.
        tv.StopHub();
        tv.StartHub(tv.Hub);
        tv.Restart();
        tv.Do("click ResumeButton");
        tv.Until(() => tv.Text("MenuNotice") != "", "the notice");
        Assert.Equal("That game has ended — its room is closed.", tv.Text("MenuNotice"));
        // A refused resume also hides the button and deletes saved-game.json, so the offer is not
        // made again.
        Assert.False(tv.Named("ResumeButton").activeSelf);
        Assert.False(File.Exists(Path.Combine(tv.Folder, "data", "saved-game.json")));
    }

    [Fact]
    public void Job11_ConnectionLost_ClocksFreezeThenPhonesAreSentBack()
    {
        using var tv = new Tv();
        var phones = tv.Play("Ann", "Bob");
        phones[0].Send("answer", tv.Game.FakeRightReply());
        tv.Frames(8);
        // While HoldHub is true the TV stays in its lost-connection state, which the banner and
        // frozen clock below depend on.
        tv.HoldHub = true;
        // Asks the hub to drop the host connection of this room.
        tv.Post($"/host/drop?room={tv.Find<HubClient>().RoomCode}");
        tv.Until(() => tv.Text("GameText").Contains("Lost the server — reconnecting…"), "the banner");
        var left = tv.Text("TimerText");
        // A hundred frames pass with the clock unchanged, so the question timer stands still while
        // the server is lost.
        tv.Frames(100);
        Assert.Equal(left, tv.Text("TimerText"));
        Assert.Equal(GameState.Question, tv.State);

        tv.HoldHub = false;
        tv.Until(() => !tv.Text("GameText").Contains("Lost the server"), "the way back");
        Assert.Equal(GameState.Question, tv.State);
        // Phones get the question again with the frozen time; frozen at 17, secondsLeft must lie
        // from 16 to 19.
        Assert.InRange(Data(phones[1]).GetProperty("secondsLeft").GetDouble(), int.Parse(left) - 1, 19); // sent again, as it stood
        // Ann's answer from before the drop is still locked in after the way back.
        Assert.Equal("Answer locked in", Data(phones[0]).GetProperty("message").GetString());
    }

    [Fact]
    public void Job11_ConnectionLost_TheRoomIsGone_BackToTheMenu()
    {
        using var tv = new Tv();
        tv.Play("Ann", "Bob");
        // With the hub restarted the room is gone, so the TV goes back to the menu with no game
        // state and the game panel hidden.
        tv.StopHub();
        tv.StartHub(tv.Hub);
        tv.Until(() => tv.Named("MenuPanel").activeSelf, "the menu");
        Assert.Null(tv.State);
        Assert.False(tv.Named("GamePanel").activeSelf);
    }

    [Fact]
    public void Job14_SeenQuestions_KeptPerTopicSentBeforeTheDrawThenStartedOver()
    {
        // Seven science ids already seen; with the two this short game draws, the topic has no
        // unseen question left, which the second half relies on.
        string[] earlier = ["sci-01", "sci-02", "sci-03", "sci-04", "sci-05", "sci-06", "sci-07"];
        using var tv = new Tv(folder =>
        {
            MenuJobs.Short(folder);
            // Written before the Tv starts, in the Topics and science shape the TV reads, so the
            // draw skips these seven.
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            File.WriteAllText(Path.Combine(folder, "data", "seen-questions.json"),
                JsonSerializer.Serialize(new { Topics = new { science = earlier } }));
        });
        // Reads the list back from disk on each call, so it sees whatever the TV has written so
        // far.
        string[] Seen() => JsonDocument.Parse(File.ReadAllText(Path.Combine(tv.Folder, "data", "seen-questions.json"))).RootElement
            .GetProperty("Topics").GetProperty("science").EnumerateArray().Select(e => e.GetString()).ToArray();
        var phones = tv.Play("Ann", "Bob");
        tv.Until(() => tv.State == GameState.GameOver, "game over");
        // Sorted before comparing, so only which ids were added matters, not the order they were
        // written in.
        Assert.Equal([.. earlier, "sci-08", "sci-09"], Seen().Order());

        // Every question of the topic seen: the next draw repeats, and the list starts over.
        phones[0].Send("playAgain");
        // Checked at the first question of the new game, before a second id could join the list.
        tv.Until(() => tv.State == GameState.Question, "the next game");
        Assert.Equal([tv.Game.CurrentQuestion.Id], Seen());
    }

    [Fact]
    public void Job15_SpeechClips_NoneOnTheHub_PlayGoesOn()
    {
        var log = new StringWriter();
        var stderr = Console.Error;
        // Console.Error is swapped for a synchronized writer so that writes from any thread land
        // whole in one log the test can search.
        Console.SetError(TextWriter.Synchronized(log));
        try
        {
            using var tv = new Tv();
            tv.Play("Ann", "Bob");
            // The saved game lists the questions drawn and the Final's apart, so each id is
            // checked for its own missing-clip line.
            var saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(tv.Folder, "data", "saved-game.json"))).RootElement;
            foreach (var q in saved.GetProperty("questions").EnumerateArray().Append(saved.GetProperty("finalQuestion")))
                Assert.Contains($"No spoken clip for {q.GetProperty("id").GetString()}", log.ToString());
            // Play still reaches a question with no clips at all.
            Assert.Equal(GameState.Question, tv.State);
        }
        finally
        {
            // Console.Error is process-wide, so it is put back even when an assertion fails, or
            // later tests would write into this log.
            Console.SetError(stderr);
        }
    }

    [Fact]
    public void Job19_ProfanityFilter_MaskedWhenOnPlainWhenOff()
    {
        using var tv = new Tv();
        // Answers the first question for both phones and returns the TV's text, which by then
        // holds the reveal with Ann's answer.
        string Reveal(Phone[] phones)
        {
            phones[0].Send("answer", "damn it");
            phones[1].Send("answer", "no idea");
            return tv.Show();
        }
        // With the filter on by default, damn shows as ****.
        Assert.Contains("Ann: **** it", Reveal(tv.Play("Ann", "Bob")));
        // The filter is turned off only after a restart, so the masked run above is untouched and
        // the second game shows the answer as typed.
        tv.Restart();
        tv.Do("click OptionsButton");
        tv.Do("toggle FilterToggle");
        tv.Do("click BackButton");
        Assert.Contains("Ann: damn it", Reveal(tv.Play("Ann", "Bob")));
    }
}
