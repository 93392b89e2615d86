/*
 * Tests for game settings: how options are fitted into limits, how scoring and edition files are
 * checked, how the server's hub address gives the environment name, join links and speech links,
 * how long a saved game stays fresh, and how seen questions are tracked per topic. Most cases are
 * theories whose rows give an input and the expected result, with lists written as pipe-separated
 * strings.
 */
namespace Tests.Rules;

public class SettingsTests
{
    /// <summary>
    /// Turns a pipe-separated row value into an array, so that null or "" gives an empty list
    /// rather than one empty entry.
    /// </summary>
    static string[] L(string s) => string.IsNullOrEmpty(s) ? [] : s.Split('|');

    [Theory]
    [InlineData(1, 0, 12.5f, 2, 1, 15)]    // 2.5 steps round away from zero
    [InlineData(9, 4, 12.4f, 8, 3, 10)]
    [InlineData(5, 2, 0f, 5, 2, 5)]
    [InlineData(5, 2, 100f, 5, 2, 45)]
    public void Options_are_fitted_into_their_limits(int perRound, int rounds, float seconds, int fitPerRound, int fitRounds, int fitSeconds)
    {
        var options = new GameOptions { QuestionsPerRound = perRound, NumberOfRounds = rounds, TimeToAnswer = seconds };
        // Fit changes the options in place. The rows expect questions per round within 2..8,
        // rounds within 1..3 and seconds within 5..45 in steps of 5: 12.4 is 2.48 steps and gives
        // 10.
        GameOptionLimits.Fit(options);
        // The tuple compares all three fitted values in one assertion.
        Assert.Equal((fitPerRound, fitRounds, (float)fitSeconds), (options.QuestionsPerRound, options.NumberOfRounds, options.TimeToAnswer));
    }

    [Theory]
    [InlineData("1|2|3", 3, null)]
    [InlineData("1|2", 1, "scoring.json has 2 round-multipliers but a game can have 3 rounds")]   // three at least
    [InlineData("1|2|3", 4, "scoring.json has 3 round-multipliers but a game can have 4 rounds")]
    [InlineData(null, 1, "scoring.json has 0 round-multipliers")]
    public void Scoring_needs_a_multiplier_for_every_round(string multipliers, int rounds, string problem)
    {
        // A null row leaves RoundMultipliers null, and the expected message counts that as 0
        // multipliers.
        var scoring = new ScoringSettings { RoundMultipliers = multipliers?.Split('|').Select(double.Parse).ToArray() };
        // Problem returns null when the settings are fine, otherwise a message. The row with one
        // round still fails with two multipliers, because the check uses the three rounds a game
        // can have.
        var found = GameSettings.Problem(scoring, new GameOptions { NumberOfRounds = rounds });
        if (problem is null) Assert.Null(found);
        else Assert.StartsWith(problem, found);
    }

    [Theory]
    [InlineData("new-year", "New Year", "#5AB0FF", null)]
    [InlineData("", "", "#5AB0FF", "edition.json's id \"\"")]   // the first problem only
    [InlineData("a--b", "A", "#5AB0FF", "edition.json's id")]
    [InlineData("-x", "A", "#5AB0FF", "edition.json's id")]
    [InlineData("Xmas", "A", "#5AB0FF", "edition.json's id")]
    [InlineData("xmas", " ", "#5AB0FF", "edition.json for \"xmas\" needs a name")]
    [InlineData("xmas", "Xmas", "#FFF", "edition.json's theme \"accent\"")]
    [InlineData("xmas", "Xmas", "#FFFFFF80", "edition.json's theme \"accent\"")]
    [InlineData("xmas", "Xmas", null, "edition.json's theme \"accent\"")]
    public void An_edition_needs_an_id_a_name_and_colours(string id, string name, string accent, string problem)
    {
        // Only the start of the message is asserted. Ids must be lowercase with single inner
        // hyphens, names must not be blank, and the accent must be a six-digit colour, so "#FFF",
        // an alpha value and null all fail.
        var found = new EditionSettings { Id = id, Name = name, Theme = new EditionTheme { Accent = accent } }.Problem();
        if (problem is null) Assert.Null(found);
        else Assert.StartsWith(problem, found);
    }

    [Theory]
    [InlineData("https://api.gamehub.example/hub", "Prod")]
    [InlineData("https://api-test.gamehub.example/hub", "Test")]
    [InlineData("http://192.168.1.5:5000/hub", "Laptop")]
    [InlineData("https://elsewhere.example/hub", "Other")]
    [InlineData("not a url", "Other")]
    public void The_hubs_host_names_the_deployment(string hub, string environment) =>
        Assert.Equal(environment, new ServerSettings { HubUrl = hub }.Environment);

    [Theory]
    [InlineData("https://play.example/", "https://play.example/join?room=ABCD", "play.example/join")]
    [InlineData(" ", "http://10.0.0.7:5000/join?room=ABCD", "10.0.0.7:5000/join")]
    public void The_join_address_is_the_set_one_or_this_machines_with_the_hubs_port(string join, string link, string address)
    {
        // The hub's port 5000 is reused when the join address falls back to this machine.
        var server = new ServerSettings { HubUrl = "http://localhost:5000/hub", JoinUrl = join };
        var asked = 0;
        // Counts calls, so the test can show that the network address is looked up only when
        // JoinUrl is blank, once per call.
        string Network() { asked++; return "10.0.0.7"; }
        Assert.Equal(link, server.JoinLink("ABCD", Network));
        // The address drops the scheme and the query.
        Assert.Equal(address, server.JoinAddress(Network));
        Assert.Equal(string.IsNullOrWhiteSpace(join) ? 2 : 0, asked);
    }

    [Fact]
    public void A_questions_speech_is_fetched_from_the_hubs_site() =>
        Assert.Equal("http://localhost:5000/speech/q7.mp3", new ServerSettings { HubUrl = "http://localhost:5000/hub" }.SpeechUrl("q7"));

    [Theory]
    [InlineData(299, true)]
    [InlineData(300, false)]   // exactly five minutes is stale
    public void A_saved_game_is_fresh_for_under_five_minutes(int secondsAgo, bool fresh)
    {
        // A fixed instant keeps the boundary exact: 299 seconds is fresh, and exactly 300 is
        // stale.
        var now = DateTimeOffset.UnixEpoch.AddDays(1);
        Assert.Equal(fresh, new GameSnapshot { SavedAt = now.AddSeconds(-secondsAgo) }.IsFresh(now));
    }

    [Fact]
    public void Seen_questions_keep_first_play_order_once_each_and_reading_adds_no_topic()
    {
        var seen = new SeenQuestions();
        seen.Add("art", "q2");
        seen.Add("art", "q1");
        seen.Add("art", "q2");
        // Reading a topic that was never added gives an empty list without creating that topic.
        Assert.Empty(seen.For("music"));
        Assert.Equal(["art"], seen.Topics.Keys);
        var back = SeenQuestions.FromJson(seen.ToJson());
        Assert.Equal(["q2", "q1"], back.For("art"));
        // JSON null reads back as an empty set of topics.
        Assert.Empty(SeenQuestions.FromJson("null").Topics);
    }

    [Theory]
    [InlineData("q9|q2", "")]            // a repeat: the topic starts over
    [InlineData("q8|q9", "q1|q2")]
    [InlineData("", "q1|q2")]
    public void A_draw_that_repeats_starts_only_its_topic_over(string drawn, string after)
    {
        var seen = new SeenQuestions();
        foreach (var t in new[] { "art", "music" }) { seen.Add(t, "q1"); seen.Add(t, "q2"); }
        // If any drawn id was already seen, only this topic's list is cleared. A draw of new ids,
        // or an empty draw, leaves the list as it was and adds nothing.
        seen.StartOverIfRepeated("art", L(drawn));
        Assert.Equal(L(after), seen.For("art"));
        Assert.Equal(["q1", "q2"], seen.For("music"));
    }
}
