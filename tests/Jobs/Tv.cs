using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

namespace Tests.Jobs;

/// <summary>
/// The TV console as its start joins it: the scene from TvScene on the engine stand-in, the real HubClient talking to
/// the hub stand-in run here on loopback, and phones through the hub's phone endpoints. Frames are stepped with the
/// test's own clock, so timers pass at once. Each test has its own copy of the program's folder and its own data.
/// </summary>
public sealed class Tv : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("tv-").FullName;
    public string Hub { get; private set; }
    private WebApplication hub;
    private readonly HttpClient http = new();

    /// <param name="edit">Changes the test's copy of the settings (its folder given) before the launch.</param>
    public Tv(Action<string> edit = null, params string[] hubArgs)
    {
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories)
                     .Where(f => f.Contains("StreamingAssets") || f.Contains("Resources")))
        {
            var copy = Path.Combine(Folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        StartHub("http://127.0.0.1:0", hubArgs);
        Setting("server.json", "hub-url", Hub + "/hub");
        Setting("server.json", "join-url", Hub);
        edit?.Invoke(Folder);
        Launch();
    }

    public void StartHub(string url, params string[] args)
    {
        hub = HubServer.Build(["--urls", url, .. args]);
        hub.Use(async (context, next) =>
        {
            while (HoldHub && context.Request.Path.StartsWithSegments("/hub")) await Task.Delay(20);
            await next(context);
        });
        // Off the player's main-thread context, which the test thread carries and only frames run.
        Task.Run(() => hub.StartAsync()).GetAwaiter().GetResult();
        Hub = hub.Urls.First();
    }

    /// <summary>Stops the hub, cutting what is still open after a second (the TV's connection).</summary>
    public void StopHub() => Task.Run(() => hub.StopAsync(new CancellationTokenSource(1000).Token)).GetAwaiter().GetResult();

    /// <summary>Holds new connections to the hub at the door while set: a reconnecting TV waits.</summary>
    public volatile bool HoldHub;

    /// <summary>Sets one key of a settings file in the test's copy.</summary>
    public void Setting(string file, string key, object value) => Setting(Folder, file, key, value);

    /// <summary>Sets one key of a settings file in the copy at that folder (for the constructor's edit).</summary>
    public static void Setting(string folder, string file, string key, object value)
    {
        var path = Path.Combine(folder, "StreamingAssets", file);
        var json = JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
        json[key] = value;
        File.WriteAllText(path, JsonSerializer.Serialize(json));
    }

    /// <summary>How many phone inputs the TV has taken.</summary>
    public int Inputs { get; private set; }

    public void Launch()
    {
        // A launch is a new process: the host lines' cache (unlike SettingsFiles, it has no Forget) starts empty.
        typeof(HostLines).GetField("all", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Player.DataPath = Folder;
        Player.PersistentDataPath = Path.Combine(Folder, "data");
        Directory.CreateDirectory(Player.PersistentDataPath);
        Player.Load(typeof(GameController).Assembly, () => TvScene.Build());
        Find<HubClient>().InputReceived += _ => Inputs++;
        Frames(3);
    }

    /// <summary>The TV killed (no quit) and started again on the same data.</summary>
    public void Restart()
    {
        Player.Unload();
        Launch();
    }

    public string Do(string command) => Player.Command(command);

    public string Show() => Player.Command("show");

    public T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);

    /// <summary>The scene's object of that name, inactive ones included; null if none.</summary>
    public GameObject Named(string name) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
        .FirstOrDefault(t => t.name == name)?.gameObject;

    /// <summary>The text of the scene's text object of that name, tags and all.</summary>
    public string Text(string name) => Named(name).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>Whether the hub turns a phone away from the room.</summary>
    public bool JoinRefused(string room) => Post($"/phones/join?room={room}&name=Zed").TryGetProperty("error", out _);

    public GameController Game => Find<GameController>();

    public GameState? State => Game.Machine?.State;

    public void Frames(int count, float seconds = 0.25f)
    {
        for (var i = 0; i < count; i++)
        {
            Player.Step(seconds);
            Thread.Sleep(1);
        }
    }

    /// <summary>Steps frames for a few real seconds, long enough for what the TV asks of the hub to come back.</summary>
    public void Wait(double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds) Frames(1);
    }

    /// <summary>Steps frames until done, failing with what the TV shows if a few real seconds pass first.</summary>
    public void Until(Func<bool> done, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(20))
                throw new TimeoutException($"Never: {what}\n{Show()}");
            Frames(1);
        }
    }

    public string CreateLobby()
    {
        Do("click CreateLobbyButton");
        Until(() => State == GameState.Lobby, "the lobby");
        return Find<HubClient>().RoomCode;
    }

    public Phone Join(string name)
    {
        var joined = Post($"/phones/join?room={Find<HubClient>().RoomCode}&name={name}");
        var phone = new Phone(this, joined.GetProperty("playerId").GetString(), joined.GetProperty("sessionToken").GetString());
        Until(() => Game.LobbyMembers.Any(m => m.Id == phone.Id), name + " joining");
        return phone;
    }

    /// <summary>A lobby of the given players, the first of them the VIP, and the game started by the VIP.</summary>
    public Phone[] Play(params string[] names)
    {
        CreateLobby();
        var phones = names.Select(Join).ToArray();
        phones[0].Send("start");
        Until(() => State == GameState.Question, "the first question");
        return phones;
    }

    /// <summary>Every phone answers the question on the TV, right or wrong as its turn says; the reveal follows.</summary>
    public void Answer(Phone[] phones, Func<int, bool> right)
    {
        var state = State;
        for (var i = 0; i < phones.Length; i++)
            phones[i].Send("answer", right(i) ? Game.FakeRightReply() : Game.FakeWrongReply());
        Until(() => State != state, "the reveal");
    }

    public JsonElement Post(string path) => Read(http.Send(new HttpRequestMessage(HttpMethod.Post, Hub + path)));

    public JsonElement Get(string path) => Read(http.Send(new HttpRequestMessage(HttpMethod.Get, Hub + path)));

    private static JsonElement Read(HttpResponseMessage response) =>
        response.Content.ReadFromJsonAsync<JsonElement>().GetAwaiter().GetResult();

    public void Dispose()
    {
        Player.Unload();
        StopHub();
        http.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>One phone in the room, through the hub's phone endpoints.</summary>
public record Phone(Tv Tv, string Id, string Token)
{
    /// <summary>Sends an input and lets the TV take it.</summary>
    public void Send(string kind, string value = "")
    {
        var taken = Tv.Inputs + 1;
        Tv.Post($"/phones/input?token={Token}&kind={kind}&value={Uri.EscapeDataString(value)}");
        Tv.Until(() => Tv.Inputs >= taken, $"{kind} from {Id}");
    }

    /// <summary>What the phone shows: its screen's name and data, and the room's tally.</summary>
    public JsonElement Screen()
    {
        Thread.Sleep(50);
        Tv.Frames(2);
        return Tv.Get($"/phones/screen?token={Token}");
    }
}
