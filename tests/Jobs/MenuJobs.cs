/*
 * Checks the TV at and around the main menu: launch, creating a lobby and its QR code, options
 * kept across a restart, the hub refusing a lobby, an outdated protocol or a paused edition, error
 * reports, going back and quitting. Settings are edited in the folder before launch through
 * Tv.Setting or the helpers Short and WinterEdition, and extra arguments such as
 * --Hub:ProtocolVersion=2 change the hub's side. A closed room is checked with JoinRefused on the
 * code read before leaving.
 */
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Jobs;

/// <summary>The jobs at the menu: launch, lobby, options, the hub's verdicts on this build, quit.</summary>
public class MenuJobs
{
    [Fact]
    public void Job01_Launch_ShowsTheMenuConnectedAndFullScreen()
    {
        using var tv = new Tv();
        var shown = tv.Show();
        Assert.Contains("TitleText: Trivia", shown);
        foreach (var label in new[] { "Create Lobby", "Options", "Quit" }) Assert.Contains("Label: " + label, shown);
        var port = new Uri(tv.Hub).Port;
        // The privacy and terms lines name the hub's own host and port, taken from tv.Hub.
        Assert.Contains($"Privacy: 127.0.0.1:{port}/privacy", shown);
        Assert.Contains($"Terms: 127.0.0.1:{port}/terms", shown);
        tv.Wait(2); // the hub's answer to this protocol version (a refusal takes over a second)
        Assert.False(tv.Find<HubClient>().Outdated);
        Assert.Equal("", tv.Text("MenuNotice"));
        // The title's rotation before three frames must differ after them, showing TvBob moves it.
        var title = tv.Named("TitleText");
        var rest = title.transform.localRotation;
        tv.Frames(3);
        Assert.NotNull(title.GetComponent<TvBob>());
        Assert.NotEqual(rest, title.transform.localRotation);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
    }

    [Fact]
    public void Job02_CreateLobby_ShowsCodeJoinAddressQrTopicsAndCount()
    {
        using var tv = new Tv();
        var code = tv.CreateLobby();
        Assert.Equal(code, tv.Text("RoomCodeText"));
        Assert.Contains($"127.0.0.1:{new Uri(tv.Hub).Port}/join", tv.Text("HowToJoinText"));
        // The QR image is the join link's code, dark modules black, inside a quiet zone of four, its top row last.
        var qr = (Texture2D)tv.Named("QrImage").GetComponent<RawImage>().texture;
        // The expected symbol is the join link encoded at medium error correction by the QR
        // library the test uses; the TV must produce the same modules.
        var link = Net.Codecrete.QrCodeGenerator.QrCode.EncodeText($"{tv.Hub}/join?room={code}", Net.Codecrete.QrCodeGenerator.QrCode.Ecc.Medium);
        // Four quiet modules on each side: a 25-module code gives a 33-pixel texture.
        var (size, pixels) = (link.Size + 8, qr.GetPixels32());
        Assert.Equal(size, qr.width);
        for (var y = 0; y < link.Size; y++)
            for (var x = 0; x < link.Size; x++)
                Assert.Equal(link.GetModule(x, y), pixels[(size - 5 - y) * size + x + 4].r == 0);
        var shown = tv.Show();
        Assert.Contains("Science & Nature", shown);
        Assert.Contains("Geography", shown);
        Assert.Contains("PlayersText: Players: 0", shown);
        // The new room accepts joins.
        Assert.False(tv.JoinRefused(code));
    }

    [Fact]
    public void Job02_CreateLobby_RefusedByTheHub_ShowsItsReason()
    {
        // A max-players of 0 makes the hub refuse the room, and its reason is shown word for word
        // at the menu.
        using var tv = new Tv(folder => Tv.Setting(folder, "gameoptions.json", "max-players", 0));
        tv.Do("click CreateLobbyButton");
        tv.Until(() => tv.Text("MenuNotice") != "", "the notice");
        Assert.Equal("max players must be at least 1, not 0", tv.Text("MenuNotice"));
        Assert.Null(tv.State);
        Assert.True(tv.Named("MenuPanel").activeSelf);
    }

    [Fact]
    public void Job08_BackToMenu_FromTheLobbyAndFromGameOver_ClosesTheRoom()
    {
        using var tv = new Tv(Short);
        var code = tv.CreateLobby();
        tv.Do("click BackToMenuButton");
        tv.Until(() => tv.Named("MenuPanel").activeSelf, "the menu");
        // Leaving the lobby closes the room, so a join with its code is refused.
        Assert.True(tv.JoinRefused(code));

        tv.Play("Ann", "Bob");
        // Read again because Play creates a new room.
        code = tv.Find<HubClient>().RoomCode;
        // Waits for the MainMenuButton to show, which happens at game over.
        tv.Until(() => tv.Named("MainMenuButton").activeInHierarchy, "game over");
        tv.Do("click MainMenuButton");
        tv.Until(() => tv.Named("MenuPanel").activeSelf, "the menu");
        Assert.False(tv.Named("GamePanel").activeSelf);
        Assert.True(tv.JoinRefused(code));
    }

    [Fact]
    public void Job10_Options_ChangedShownKeptAndReverted()
    {
        using var tv = new Tv();
        tv.Do("click OptionsButton");
        // Sliders are set by position; the strings below show TimeSlider 3 as 15 s, SoundSlider 5
        // as 50% and MusicSlider 7 as 35%.
        tv.Do("slide QuestionsSlider 5");
        tv.Do("slide RoundsSlider 1");
        tv.Do("slide TimeSlider 3");
        tv.Do("toggle FinalToggle");
        tv.Do("slide SoundSlider 5");
        tv.Do("slide MusicSlider 7");
        tv.Do("toggle FilterToggle");
        string[] values = ["QuestionsSliderValue: 5", "RoundsSliderValue: 1", "TimeSliderValue: 15 s", "SoundSliderValue: 50%", "MusicSliderValue: 35%"];
        foreach (var value in values) Assert.Contains(value, tv.Show());
        tv.Do("click BackButton");

        // The changes must survive a restart, and SettingsFiles.Options must carry the new five
        // questions.
        tv.Restart();
        tv.Do("click OptionsButton");
        foreach (var value in values) Assert.Contains(value, tv.Show());
        Assert.False(tv.Named("FinalToggle").GetComponent<Toggle>().isOn);
        Assert.False(tv.Named("FilterToggle").GetComponent<Toggle>().isOn);
        Assert.Equal(5, SettingsFiles.Options.QuestionsPerRound);

        // Revert goes to the defaults of 3, 2 and 20 s with the Final on, not to the values saved
        // before this visit.
        tv.Do("click RevertButton");
        foreach (var value in new[] { "QuestionsSliderValue: 3", "RoundsSliderValue: 2", "TimeSliderValue: 20 s" }) Assert.Contains(value, tv.Show());
        Assert.True(tv.Named("FinalToggle").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void Job12_Outdated_NoticeAndCreateDisabled()
    {
        // No folder hook; the hub runs with protocol version 2, against which this TV counts as
        // out of date.
        using var tv = new Tv(null, "--Hub:ProtocolVersion=2");
        tv.Until(() => tv.Text("MenuNotice") != "", "the notice");
        Assert.Contains("out of date", tv.Text("MenuNotice"));
        // Do reports the button as not interactable instead of clicking it, and RoomCode stays
        // null after three frames.
        Assert.Contains("not interactable", tv.Do("click CreateLobbyButton"));
        tv.Frames(3);
        Assert.Null(tv.Find<HubClient>().RoomCode);
    }

    /// <summary>
    /// An edition with its own id, name and background and accent colours in html hex.
    /// </summary>
    const string Edition = """{"id": "winter", "name": "Winter Edition", "theme": {"background": "#0A1A2A", "accent": "#5AB0FF"}}""";

    /// <summary>
    /// Writes the edition file and a host line under the edition id followed by -game-start, the
    /// line the round intro then shows.
    /// </summary>
    static void WinterEdition(string folder)
    {
        File.WriteAllText(Path.Combine(folder, "StreamingAssets", "edition.json"), Edition);
        var lines = Path.Combine(folder, "Resources", "Host", "host-lines.json");
        var all = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(lines));
        all["winter-game-start"] = ["A frosty welcome to the winter quiz!"];
        File.WriteAllText(lines, JsonSerializer.Serialize(all));
    }

    [Fact]
    public void Job13_Edition_NamedColouredSentToPhonesAndHosted()
    {
        using var tv = new Tv(WinterEdition);
        Assert.Contains("EditionSubtitle: Winter Edition", tv.Show());
        // The hex colours arrive as exact bytes: #0A1A2A becomes 10, 26, 42 with full alpha.
        Assert.Equal(new Color32(0x0A, 0x1A, 0x2A, 255), (Color32)tv.Find<Camera>().backgroundColor);
        Assert.Equal(new Color32(0x5A, 0xB0, 0xFF, 255), (Color32)tv.Named("CreateLobbyButton").GetComponent<Image>().color);
        tv.CreateLobby();
        Assert.Contains("EditionText: Winter Edition", tv.Show());
        var ann = tv.Join("Ann");
        tv.Join("Bob");
        // Phones get the accent as the same html string.
        Assert.Equal("#5AB0FF", ann.Screen().GetProperty("data").GetProperty("theme").GetProperty("accent").GetString());
        ann.Send("start");
        tv.Until(() => tv.State == GameState.RoundIntro, "the round intro");
        Assert.Equal("A frosty welcome to the winter quiz!", tv.Text("SubtitleText"));
    }

    [Fact]
    public void Job13_Edition_Discontinued_ShowsThePausedPopupWithQuit()
    {
        // The edition's id is listed as discontinued on the hub's side, which brings up the paused
        // popup.
        using var tv = new Tv(WinterEdition, "--Hub:DiscontinuedEditions:0=winter");
        tv.Until(() => tv.Named("EditionPausedPopup") != null, "the paused popup");
        Assert.Contains("Title: Thanks for playing the Winter Edition", tv.Show());
        Assert.Contains("not interactable", tv.Do("click CreateLobbyButton"));
        // The popup's Quit button is named QuitButton(Clone), the name Unity gives an instantiated
        // copy; clicking it sets Player.HasQuit.
        tv.Do("click QuitButton(Clone)");
        Assert.True(Player.HasQuit);
    }

    [Fact]
    public void Job16_ErrorReporting_ErrorsArriveWithTheRoomCode()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so HttpListener can
        // bind that port, which another process could take in between.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new System.Net.HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var bodies = new System.Collections.Concurrent.ConcurrentQueue<string>();
        // A local report endpoint: each request body, ungzipped when sent with gzip, is queued and
        // answered with an empty response.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var call = await listener.GetContextAsync();
                var body = call.Request.Headers["Content-Encoding"] == "gzip"
                    ? new System.IO.Compression.GZipStream(call.Request.InputStream, System.IO.Compression.CompressionMode.Decompress)
                    : call.Request.InputStream;
                bodies.Enqueue(new StreamReader(body).ReadToEnd());
                call.Response.Close();
            }
        });

        // The DSN puts the key before the @ and project 1 at the end, aimed at the local listener.
        using var tv = new Tv(folder => Tv.Setting(folder, "server.json", "sentry-dsn", $"http://key@127.0.0.1:{port}/1"));
        var code = tv.CreateLobby();
        // An error logged through Debug.LogError must arrive with the room code under RoomCode in
        // its JSON.
        Debug.LogError("Something broke");
        tv.Until(() => bodies.Any(b => b.Contains("Something broke") && b.Contains($"\"RoomCode\":\"{code}\"")), "the report");
    }

    [Fact]
    public void Job20_Quit_ClosesTheRoom()
    {
        using var tv = new Tv();
        var code = tv.CreateLobby();
        // Quitting from the lobby sets Player.HasQuit and closes the room as well.
        tv.Do("quit");
        Assert.True(Player.HasQuit);
        Assert.True(tv.JoinRefused(code));
    }

    /// <summary>One round of two questions, five seconds each, no Final.</summary>
    internal static void Short(string folder)
    {
        // Used as a Tv folder hook; Setting calls the caller's hook makes after Short can
        // overwrite these values, as Job07 does with the Final.
        Tv.Setting(folder, "gameoptions.json", "number-of-rounds", 1);
        Tv.Setting(folder, "gameoptions.json", "questions-per-round", 2);
        Tv.Setting(folder, "gameoptions.json", "time-to-answer", 5);
        Tv.Setting(folder, "gameoptions.json", "final-question", false);
    }
}
