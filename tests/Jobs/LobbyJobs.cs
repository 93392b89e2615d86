/*
 * Checks the lobby from both ends: phones join, drop, rejoin, leave, pick topics and press, and
 * the TV's text, rows and sprite must follow. The last test drives the GameController's Inspector
 * methods by name through Do, with fake players in place of phones, from the lobby through answers
 * and reveals to game over and a new game.
 */
using UnityEngine;

namespace Tests.Jobs;

/// <summary>The jobs in the lobby: the roster, the topic, a phone's press, the Inspector's fake players.</summary>
public class LobbyJobs
{
    [Fact]
    public void Job03_Roster_JoinsDropsRejoinsKicksAndLeaves()
    {
        using var tv = new Tv();
        tv.CreateLobby();
        var (ann, bob, cy) = (tv.Join("Ann"), tv.Join("Bob"), tv.Join("Cy"));
        // Ann joined first and is the VIP; the count includes all three.
        Assert.Contains("PlayersText: Players: 3 | Ann is VIP", tv.Show());
        var lobby = bob.Screen();
        Assert.Equal("Lobby", lobby.GetProperty("screen").GetString());
        var data = lobby.GetProperty("data");
        Assert.Equal(["Ann", "Bob", "Cy"], data.GetProperty("players").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        Assert.True(data.GetProperty("players")[0].GetProperty("vip").GetBoolean());
        // The lobby offers the same two topics the menu lists.
        Assert.Equal(2, data.GetProperty("topics").GetArrayLength());
        // A null startBlockedBy means the VIP may start; it turns non-null once Ann is left alone.
        Assert.Equal(System.Text.Json.JsonValueKind.Null, data.GetProperty("startBlockedBy").ValueKind);

        // Reads the name text of the row object named Row plus the phone's id, whose rich text
        // carries the #FFFFFF66 colour while that player is dropped.
        string Row(Phone phone) => tv.Named("Row " + phone.Id).transform.Find("Name").GetComponent<TMPro.TMP_Text>().text;
        // Drop and rejoin cut and restore Cy's phone without leaving, so the row dims and comes
        // back rather than going away.
        tv.Post($"/phones/drop?token={cy.Token}");
        tv.Until(() => Row(cy).Contains("#FFFFFF66"), "Cy dimmed");
        tv.Post($"/phones/rejoin?token={cy.Token}");
        tv.Until(() => !Row(cy).Contains("#FFFFFF66"), "Cy back");

        // Clicking a row on the TV removes that player, which the count of two shows.
        tv.Do($"click Row {cy.Id}");
        Assert.Contains("Players: 2", tv.Show());
        var dan = tv.Join("Dan");
        // The VIP kicks Dan, then Bob leaves of his own accord, leaving Ann alone among the lobby
        // members.
        ann.Send("kick", dan.Id);
        bob.Send("leave");
        Assert.Contains("Players: 1", tv.Show());
        Assert.Equal([ann.Id], tv.Game.LobbyMembers.Select(m => m.Id));
        Assert.NotEqual(System.Text.Json.JsonValueKind.Null, ann.Screen().GetProperty("data").GetProperty("startBlockedBy").ValueKind);
        // A kicked phone's token no longer gets a screen; the reply carries an error property
        // instead.
        Assert.True(tv.Get($"/phones/screen?token={dan.Token}").TryGetProperty("error", out _));
    }

    [Fact]
    public void Job04_Topic_TheVipPicksAndTheListFollows()
    {
        using var tv = new Tv();
        tv.CreateLobby();
        var (ann, bob) = (tv.Join("Ann"), tv.Join("Bob"));
        // Science & Nature is the topic picked by default.
        Assert.Contains("● Science & Nature", tv.Show());
        ann.Send("topic", "geography");
        Assert.Contains("● Geography", tv.Show());
        // Only the VIP picks: Bob's choice of science is ignored and geography stays filled.
        bob.Send("topic", "science");
        Assert.Contains("○ Science & Nature | ● Geography", tv.Show());
        Assert.Equal("geography", ann.Screen().GetProperty("data").GetProperty("topic").GetString());
    }

    [Fact]
    public void Job17_Press_PopsTheSpriteInANewColour()
    {
        using var tv = new Tv();
        var code = tv.CreateLobby();
        var sprite = tv.Named("PressSprite");
        var colour = sprite.GetComponent<SpriteRenderer>().color;
        // A press named Ann for this room, sent with no phone joined.
        tv.Post($"/phones/press?room={code}&name=Ann");
        // Steps 0.02 s frames until the colour changes, giving up after ten seconds of real time
        // so a press that never lands fails at the assertion.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (sprite.GetComponent<SpriteRenderer>().color == colour && clock.Elapsed.TotalSeconds < 10) tv.Frames(1, 0.02f);
        Assert.NotEqual(colour, sprite.GetComponent<SpriteRenderer>().color);
        // Mid-pop the sprite is scaled past 1.1, and ten more short frames bring it back to
        // exactly 1.
        Assert.True(sprite.transform.localScale.x > 1.1f);
        tv.Frames(10, 0.02f);
        Assert.Equal(1f, sprite.transform.localScale.x);
    }

    [Fact]
    public void Job18_FakePlayers_TheInspectorsMoves()
    {
        using var tv = new Tv(folder =>
        {
            Tv.Setting(folder, "gameoptions.json", "number-of-rounds", 1);
            Tv.Setting(folder, "gameoptions.json", "final-question", false);
        });
        tv.CreateLobby();
        // Do runs a named GameController method as the Inspector's buttons would; the first fake
        // added becomes VIP.
        tv.Do("call GameController AddFakePlayer");
        tv.Do("call GameController AddFakePlayer");
        Assert.Contains("Players: 2 | Fake 1 is VIP", tv.Show());
        tv.Do("call GameController StartGame");
        tv.Until(() => tv.State == GameState.Question, "the first question");

        // A dropped fake isn't waited for.
        tv.Do("call GameController FakeDrop fake-2");
        // With fake-2 dropped, fake-1's answer alone completes the question and reveals at once.
        tv.Do($"call GameController FakeAnswer fake-1 {tv.Game.FakeRightReply()}");
        Assert.Equal(GameState.Reveal, tv.State);
        Assert.Contains("✔ Fake 1", tv.Show());

        // A rejoined one is, until the reveal is called.
        tv.Do("call GameController FakeRejoin fake-2");
        // Continue leaves the reveal for the next question with no frames run.
        tv.Do("call GameController Continue");
        Assert.Equal(GameState.Question, tv.State);
        tv.Do($"call GameController FakeAnswer fake-1 {tv.Game.FakeWrongReply()}");
        // Fake-2 counts again, so one answer leaves the question open until RevealAnswers forces
        // it.
        Assert.Contains("1 of 2 answered", tv.Show());
        tv.Do("call GameController RevealAnswers");
        Assert.Contains("✘ Fake 1", tv.Show());

        // On their own, both answer before the clock is up.
        tv.Do("call GameController FakePlayersAnswerThemselves true");
        tv.Do("call GameController Continue");
        tv.Until(() => tv.State == GameState.Reveal, "the fakes' answers");
        // A clock not yet at 0 shows the reveal came from the fakes' answers, not from time
        // running out.
        Assert.NotEqual("0", tv.Text("TimerText"));
        Assert.All(tv.Game.FakePlayers, f => Assert.NotNull(f.Answer));

        // From this reveal two Continues reach game over, since the settings allow one round and
        // no Final.
        tv.Do("call GameController Continue");
        tv.Do("call GameController Continue");
        Assert.Equal(GameState.GameOver, tv.State);
        tv.Do("call GameController PlayAgain");
        tv.Until(() => tv.State == GameState.RoundIntro, "a new game");
    }
}
