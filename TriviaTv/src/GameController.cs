using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using TMPro;
using Trivia.Contracts;
using UnityEngine;

/// <summary>
/// Turns server events into game flow. Knows almost nothing of game rules;
/// those live in GameStateMachine and QuestionAnswers.
/// </summary>
public class GameController : MonoBehaviour
{
    private const string FinalGetReady = "Get ready — the Final Question! You'll wager some of your points.";
    private const string WagerLocked = "Wager locked in";
    private const string NothingToWager = "You have no points to wager, but answer anyway!";
    private const string WatchTheTv = "Watch the TV!";
    private const string AnswerLocked = "Answer locked in";
    private const string ScoresUp = "Scores are up";

    /// <summary>
    /// Placed Final wagers by player id, already clamped; a missing entry settles as 0.
    /// </summary>
    private readonly Dictionary<string, int> wagers = new();
    [SerializeField] private GameView gameView; // TMP UI stuffs, used for pop ups, questions, scoreboard, ect
    [SerializeField] private TvAudio tvAudio; // music/sfx player
    class Player
    {
        public string Name;
        public int Score;
        public int RoundScore;
        public bool Connected = true;
    }

    private List<GameView.FinalLine> finalLines = new();         // final results order and display
    private readonly List<string> finalOrder = new();                 // the order the Final's results are revealed in
    
    private readonly Dictionary<string, Player> players = new();    // all connected clients / player info (id, name, connceted, score, etc)
    private Lobby lobby = new();                                    // waiting room, holds all info relevant to it (self managed)
    private int fakePlayersAdded; // how many fake players with have been added for debug

    /// <summary>The players in the order they joined.</summary>
    public IReadOnlyList<Lobby.Member> LobbyMembers => lobby.Members;

    /// <summary>Fires when the lobby changes, so that something can redraw its list.</summary>
    public event System.Action LobbyChanged;

    public string LobbyVip => lobby.Vip;

    /// <summary>The topics this room can play, from the server — empty until the room is open.</summary>
    public IReadOnlyList<TopicInfo> Topics => hubClient.Topics;

    // The chosen theme.
    public string Topic { get; private set; }

    /// <summary>Whether fake players answer and wager on their own.</summary>
    public bool FakePlayersAnswerThemselves { get; set; }

    /// <summary>
    /// Starts out empty, so AnsweredRows and HasAnswered work before the first question.
    /// </summary>
    private QuestionAnswers answers = new(Array.Empty<string>());


    public GameStateMachine Machine { get; private set; }
    /// <summary>The question the round is on, in multiple choice order already, or null outside one.</summary>
    public TriviaQuestion CurrentQuestion =>
        Machine?.State is GameState.Question or GameState.Reveal or GameState.FinalQuestion or GameState.FinalReveal
            ? Current
            : null;

    [SerializeField] private HubClient hubClient;
    private TriviaQuestion[] questions;                                   // all the qestions for all rounds
    private TriviaQuestion finalQuestion;           // the Final's one question
    private bool InFinal => Machine?.State is GameState.FinalIntro or GameState.FinalWager
        or GameState.FinalQuestion or GameState.FinalReveal;

    // How long a player has to answer: the Final's own clock or the usual one.
    private double AnswerSeconds => Machine?.State == GameState.FinalQuestion
        ? SettingsFiles.Options.FinalAnswerSeconds
        : SettingsFiles.Options.TimeToAnswer;

    private float finalRollEndsAt;   // wagers are not closed before the Final's intro has played out
    private float questionEndsAt;
    /// <summary>
    /// Update advances a clock-ended state at this time. Like questionEndsAt, it is shifted forward
    /// after an outage.
    /// </summary>
    private float moveOnAt;
    private string finalAnswer;

    /// <summary>The Final's own beats: the suspense over the question, the wager, the reveal.</summary>
    private void OnFinalStateChanged(GameState to)
    {
        var opts = SettingsFiles.Options;
        switch (to)
        {
            case GameState.FinalIntro:
                // Saved with atFinal, so a resume comes back to the Final's intro rather than to a
                // round question.
                SaveGame(atFinal: true);
                gameView.ShowFinalIntro(finalQuestion.Category);
                tvAudio.PlayFinalMusic();
                // The Final's intro sting; wagers are not closed before it has played out.
                finalRollEndsAt = Time.time + tvAudio.PlayFinalIntro();
                tvAudio.SpeakFinalIntro();
                tvAudio.SayHost(host.Pick(HostCommentary.BeforeFinal));
                // The intro lasts the configured seconds or the speech plus a beat, whichever is
                // longer. With 4 s configured and 6.2 s of speech left, it holds for 6.7 s.
                moveOnAt = Time.time + Mathf.Max(opts.RoundIntroSeconds, tvAudio.SpeechSecondsLeft + AfterSpeechSeconds);
                Send(hubClient.SetScreenAsync("Waiting", WaitingData(FinalGetReady)));
                break;

            case GameState.FinalWager:
                wagers.Clear();
                questionEndsAt = Time.time + opts.FinalWagerSeconds;
                tvAudio.SpeakWagers();
                foreach (var id in players.Keys)
                {
                    // A player with 0 points gets a preset wager of 0. That makes TakeWager refuse
                    // any later bet from them, and lets EndWagersIfAllIn count them as in.
                    if (MaxWager(id) > 0)
                    {
                        SendTo(id, "Wager", WagerData(id));
                    }
                    else
                    {
                        // Nothing to bet, but still answering: the screen would otherwise wait idle for the other players.
                        wagers[id] = 0;
                        SendTo(id, "Waiting", WaitingData(NothingToWager));
                    }
                }
                ShowWagers();
                // Auto-answering fake players bet at random.
                if (FakePlayersAnswerThemselves)
                {
                    foreach (var id in fakePlayerIds.ToList())
                    {
                        // The int overload of Random.Range excludes its upper bound, hence the +1:
                        // with a MaxWager of 50 the draw is from 0 to 50. Each bet may already end
                        // the wager; the fakes after it are then refused by TakeWager's state
                        // check.
                        TakeWager(id, UnityEngine.Random.Range(0, MaxWager(id) + 1).ToString(CultureInfo.InvariantCulture));
                    }
                }
                break;

            case GameState.FinalQuestion:
                answers = new QuestionAnswers(players.Keys);
                // One shuffle of the choices, for the TV and the phones alike.
                finalQuestion = QuestionReplies.WithChoicesShuffled(finalQuestion, ChoiceRandom);
                // Order: one shuffle shows every TV and phone the same jumbled list.
                shownItems = Current.Type == QuestionTypes.Order ? Shuffled(Current.Items) : new List<string>();
                // The shuffles above must come first: the TV call, OpenQuestion's phone data and
                // the fakes' replies all read the shuffled final question and shownItems.
                questionEndsAt = Time.time + opts.FinalAnswerSeconds;
                gameView.ShowFinalQuestion(finalQuestion.Category, TvQuestionText(), opts.FinalAnswerSeconds,
                    TvQuestionDetail(), TvChoices());
                tvAudio.PlayWhoosh();
                gameView.ShowAnswered(AnsweredRows());
                tvAudio.StartTicking(opts.FinalAnswerSeconds);
                tvAudio.Speak(speech.For(Current));
                if (FakePlayersAnswerThemselves)
                {
                    fakeAutoAnswers.Plan(fakePlayerIds, FakeRightReply(), Time.time, FakeWrongReply());
                }
                OpenQuestion();
                break;

            case GameState.FinalReveal:
                answers.Close();
                // SettleFinal changes the scores, so it runs once, on entering the reveal.
                // ResendFinalScreen only reads its results.
                SettleFinal();
                tvAudio.StopSpeaking();
                // Everyone's own result on their phone.
                for (var i = 0; i < finalOrder.Count; i++)
                {
                    SendTo(finalOrder[i], "Waiting", WaitingData(FinalResult(finalLines[i])));
                }
                // With moveOnAt set to now, Update continues on the next frame that is not frozen.
                moveOnAt = Time.time;
                break;
        }
    }

    /// <summary>
    /// Settles every wager, in the order the Final's results are revealed.
    /// </summary>
    private void SettleFinal()
    {
        // Credits are recomputed here for the final question. Correct below needs full credit (1
        // or more), while IsCorrect accepts anything above 0.
        credits = Credits();
        finalOrder.Clear();
        // RevealOrder reads the scores before any wager is settled, because the loop below
        // rewrites them.
        finalOrder.AddRange(FinalRound.RevealOrder(players.Keys, id => players[id].Score));
        finalLines = finalOrder
            .Select(id =>
            {
                var player = players[id];
                // A player who never wagered, for example one who missed the wager clock, settles
                // with a wager of 0.
                var wager = wagers.TryGetValue(id, out var placed) ? placed : 0;
                var correct = Credit(id) >= 1;
                var reply = answers.AnswerOf(id);
                if (reply != null)
                {
                    reply = ShowReply(reply);
                }
                if (reply != null && hubClient.FilterProfanity)
                {
                    // What a player typed is masked before the TV shows it.
                    reply = ProfanityFilter.Mask(reply);
                }
                var line = new GameView.FinalLine
                {
                    Name = player.Name,
                    Seat = lobby.SeatOf(id),
                    Typed = reply,
                    Correct = correct,
                    Wager = wager,
                    Before = player.Score,
                    After = FinalRound.Settle(player.Score, wager, correct),
                };
                // The Final can take a player below where they started; what it moved is what shows.
                player.RoundScore = line.After - line.Before;
                player.Score = line.After;
                return line;
            })
            .ToList();
    }

    /// <summary>What a player's own phone says once the Final is settled.</summary>
    private string FinalResult(GameView.FinalLine line) => line.Correct
        ? $"✔ Right! +{line.Wager} → {line.After}"
        : $"✘ Wrong ({QuestionReplies.Shown(Current)}): −{line.Wager} → {line.After}";

    /// <summary>Sends a player back to wherever the Final is while their phone stands there.</summary>
    private void ResendFinalScreen(string playerId)
    {
        switch (Machine.State)
        {
            case GameState.FinalIntro:
                SendTo(playerId, "Waiting", WaitingData(FinalGetReady));
                break;
            case GameState.FinalWager:
                if (wagers.ContainsKey(playerId))
                {
                    // A zero-point player was preset to 0, so their phone gets the no-points text
                    // again rather than the locked-in text.
                    SendTo(playerId, "Waiting", WaitingData(MaxWager(playerId) > 0 ? WagerLocked : NothingToWager));
                }
                else
                {
                    SendTo(playerId, "Wager", WagerData(playerId));
                }
                break;
            case GameState.FinalReveal:
                // Ids missing from finalOrder get the plain TV prompt; the -1 check keeps the
                // lookup inside finalLines.
                var place = finalOrder.IndexOf(playerId);
                SendTo(playerId, "Waiting", WaitingData(place < 0 ? WatchTheTv : FinalResult(finalLines[place])));
                break;
        }
    }

    /// <summary>Takes one Final wager; the wait ends once everyone connected has bet.</summary>
    private void TakeWager(string playerId, string value)
    {
        // Only the first wager counts. Later ones, unknown ids and wagers outside the wager screen
        // are dropped without a reply.
        if (Machine?.State != GameState.FinalWager || !players.ContainsKey(playerId) || wagers.ContainsKey(playerId))
        {
            return;
        }
        // A value that is not a plain integer is ignored and nothing is sent back, so the phone is
        // left where it was.
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wager))
        {
            return;
        }
        // Clamp bounds the bet by the player's score; MaxWager is only what the phone was offered.
        wagers[playerId] = FinalRound.Clamp(wager, players[playerId].Score);
        SendTo(playerId, "Waiting", WaitingData(WagerLocked));
        gameView.UpdateFinalWagers(WagerRows());
        tvAudio.PlayWager();
        EndWagersIfAllIn();
    }

    /// <summary>
    /// Ends the wager once every connected player has bet, but not before the Final's intro has played out.
    /// </summary>
    private void EndWagersIfAllIn()
    {
        // Bets that arrive during the intro do not end the wager. Update calls this every frame,
        // so the wait ends as soon as the sting is over and everyone is in.
        if (Machine?.State != GameState.FinalWager || Time.time < finalRollEndsAt)
        {
            return;
        }
        // Disconnected players are not waited for. An empty room passes All and ends the wager at
        // once.
        var allIn = players.Where(p => p.Value.Connected).All(p => wagers.ContainsKey(p.Key));
        if (allIn)
        {
            Machine.Continue();
        }
    }

    /// <summary>The most a player may wager right now.</summary>
    private int MaxWager(string playerId) => FinalRound.MaxWager(players[playerId].Score);

    /// <summary>The wager screen, up on the TV once the Final's clock is running.</summary>
    private void ShowWagers()
    {
        gameView.ShowFinalWager(finalQuestion.Category, WagerRows(), SettingsFiles.Options.FinalWagerSeconds,
            questionEndsAt - Time.time);
    }

    private IEnumerable<(string Name, int Seat, bool Wagered)> WagerRows() => players
        .Select(p => (p.Value.Name, lobby.SeatOf(p.Key), wagers.ContainsKey(p.Key)));

    /// <summary>
    /// Sent when the wager opens and again on reconnect. secondsLeft is the time left on the shared
    /// clock, floored at 0 and rounded to a tenth: 12.37 s left becomes 12.4.
    /// </summary>
    private Dictionary<string, object> WagerData(string playerId) => new()
    {
        ["category"] = finalQuestion.Category,
        ["score"] = players[playerId].Score,
        ["max"] = MaxWager(playerId),
        ["seconds"] = SettingsFiles.Options.FinalWagerSeconds,
        ["secondsLeft"] = Math.Round(Math.Max(0f, questionEndsAt - Time.time), 1),
    };

    /// <summary>Rewrites the saved game: where it is, and every score to reconcile it against.</summary>
    private void SaveGame(bool atFinal)
    {
        // Written when a question opens, before its points are added, so a resume at that index
        // starts from the totals before it.
        SavedGame.Save(new GameSnapshot
        {
            RoomCode = hubClient.RoomCode,
            HostToken = hubClient.HostToken,
            Topic = Topic,
            SavedAt = DateTimeOffset.UtcNow,
            QuestionsPerRound = Machine.QuestionsPerRound,
            NoFinal = !Machine.HasFinal,
            Questions = questions,
            FinalQuestion = finalQuestion,
            QuestionIndex = Machine.QuestionIndex,
            AtFinal = atFinal,
            // Fake players are debug guests, not people a reconnect ticket belongs to.
            Players = lobby.Members.Where(m => !fakePlayerIds.Contains(m.Id))
                .Select(m => new GameSnapshot.SavedPlayer
                {
                    Id = m.Id,
                    Name = m.Name,
                    Score = players[m.Id].Score,
                    RoundScore = players[m.Id].RoundScore,
                })
                .ToList(),
        });
    }

    /// <summary>Resumes the saved game once the hub adopted the room: scores, lobby, and the same question.</summary>
    private async void OnRoomResumed(string roomCode)
    {
        // Everything from the previous room is dropped before the saved players are put back; fake
        // players were never saved.
        var saved = SavedGame.LoadFresh();
        players.Clear();
        lobby = new Lobby();
        fakePlayerIds.Clear();
        fakePlayersAdded = 0;
        foreach (var player in saved.Players)
        {
            // Restored players start out connected, the field's default, until a disconnect
            // arrives.
            players[player.Id] = new Player { Name = player.Name, Score = player.Score, RoundScore = player.RoundScore };
            lobby.Join(player.Id, player.Name);
        }
        Topic = saved.Topic;
        questions = saved.Questions;
        finalQuestion = saved.FinalQuestion;
        // The machine is hooked up before any await, so the state changes raised by Resume below
        // reach this controller.
        Machine = new GameStateMachine();
        Machine.StateChanged += OnStateChanged;
        LobbyChanged?.Invoke();
        SendTally(CurrentTally("Scores so far"));
        Log($"Room {roomCode}: resumed at {(saved.AtFinal ? "the Final Question" : $"question {saved.QuestionIndex + 1}")} with {saved.Players.Count} players");
        // The questions come from the save, so questionsTopic stays unset and RememberShown falls
        // back to the restored Topic.
        await speech.LoadAsync(questions.Append(finalQuestion));
        await WaitForGameSounds();
        // As in BeginGame, the machine moves only once speech and game sounds have loaded.
        Check(Machine.Resume(questions.Length, saved.QuestionsPerRound, saved.QuestionIndex,
            atFinal: saved.AtFinal, hasFinal: !saved.NoFinal), "Resume");
    }

    // The question the round is on.
    private TriviaQuestion Current => InFinal ? finalQuestion : questions[Machine.QuestionIndex];
    // The multiplier of the round the game is on.
    private double Multiplier => SettingsFiles.Scoring.RoundMultipliers[Machine.Round];
    // The phone text shown before a round starts, multiplier included when played.
    private string GetReady => RoundIntro.PhoneMessage(Machine.Round + 1, Multiplier);
    // The credit each player earned on the current question.
    private Dictionary<string, double> credits = new();
    // Which items each phone was shown, so an Order answer can be read back as items.
    private List<string> shownItems = new();
    /// <summary>Fake players injected for pathing, answering on their own when the option is on.</summary>
    private readonly HashSet<string> fakePlayerIds = new();
    /// <summary>
    /// Plans when and how each fake answers; Update drains it through SendFakeAutoAnswers.
    /// </summary>
    private readonly FakeAutoAnswers fakeAutoAnswers = new(new System.Random());

    // Shuffles the multiple choice answers.
    private static readonly System.Random ChoiceRandom = new();
    private readonly SpeechClips speech = new();
    private HostCommentary host;
    private const float LobbyFirstLineSeconds = 15f;
    private const float LobbyLineEverySeconds = 30f;
    private const float AfterSpeechSeconds = 0.5f; // A beat of quiet after the last word, before moving on
    private List<string> previousLeaders = new();
    // The room's tally, shared with every phone at the table and re-sent on each change.
    private static readonly Tally NoTally = new(null, Array.Empty<TallyLine>());
    private Tally tally;
    private void Awake()
    {
        host = new HostCommentary(
            HostLines.All.ToDictionary(m => m.Key, m => m.Value.Length),
            new System.Random(),
            SettingsFiles.Edition.Id);
        seen = SeenQuestionsFile.Load();
    }

    private void OnEnable()
    {
        hubClient.RoomCreated += OnRoomCreated;
        hubClient.RoomResumed += OnRoomResumed;
        hubClient.RoomClosed += OnRoomClosed;
        hubClient.PlayerJoined += OnPlayerJoined;
        hubClient.PlayerDisconnected += OnPlayerDisconnected;
        hubClient.PlayerReconnected += OnPlayerReconnected;
        hubClient.InputReceived += OnInputReceived;
        hubClient.ConnectionLost += OnConnectionLost;
        hubClient.HostRejoined += OnHostRejoined;
    }

    private void OnDisable()
    {
        hubClient.RoomCreated -= OnRoomCreated;
        hubClient.RoomResumed -= OnRoomResumed;
        hubClient.RoomClosed -= OnRoomClosed;
        hubClient.PlayerJoined -= OnPlayerJoined;
        hubClient.PlayerDisconnected -= OnPlayerDisconnected;
        hubClient.PlayerReconnected -= OnPlayerReconnected;
        hubClient.InputReceived -= OnInputReceived;
        hubClient.ConnectionLost -= OnConnectionLost;
        hubClient.HostRejoined -= OnHostRejoined;
    }

    private float nextLobbyLine;
    /// <summary>When the connection went down, so every deadline can be pushed back by the time away once it returns.</summary>
    private float? offlineSince;

    private void Update()
    {
        if (offlineSince.HasValue)
        {
            return; // The clock is frozen until the connection is back.
        }
        switch (Machine?.State)
        {
            case GameState.Question or GameState.FinalQuestion:
                // The TV's timer, and the sound that runs out with it.
                var remaining = questionEndsAt - Time.time;
                gameView.ShowTimer(remaining);
                tvAudio.Tick(remaining);
                SendFakeAutoAnswers();
                // RevealAnswers leaves this state, so time-up fires once. EndQuestionIfAllAnswered
                // can get there first.
                if (remaining <= 0)
                {
                    tvAudio.PlayTimesUp();
                    Machine.RevealAnswers();
                }
                return;

            case GameState.FinalWager:
                // The Final's wager clock: a missed wager is read as the floor, and
                // the reveal happens once everyone is in.
                gameView.ShowTimer(questionEndsAt - Time.time);
                // When the clock runs out, the wager ends even if some players never bet.
                if (Time.time >= questionEndsAt)
                {
                    Machine.Continue();
                }
                else
                {
                    EndWagersIfAllIn();
                }
                return;

            case GameState.GameOver:
                // The final standings are revealed one step at a time.
                if (gameOverStep < gameOverSteps.Count - 1 && Time.time >= moveOnAt)
                {
                    ShowNextGameOverStep();
                }
                return;

            case GameState.Lobby:
                // A short line from the host, now and then, while people sit in the lobby.
                if (Time.time >= nextLobbyLine)
                {
                    tvAudio.SayHost(host.Pick(HostCommentary.Lobby));
                    nextLobbyLine = Time.time + LobbyLineEverySeconds;
                }
                return;

            // These states run on the moveOnAt clock alone.
            case GameState.RoundIntro:
            case GameState.Reveal:
            case GameState.Scoreboard:
            // The Final's screens that end on a clock: the suspense over the intro,
            // and the reveal once the players have seen everyone settled.
            case GameState.FinalIntro:
            case GameState.FinalReveal:
                if (Time.time >= moveOnAt)
                {
                    Machine.Continue();
                }
                break;
        }
    }

    // ContextMenu entries give me buttons in the Inspector to advance stuffs around
    [ContextMenu("Start Game")]
    public void StartGame() => BeginGame(GameState.Lobby, "Start Game");

    [ContextMenu("Reveal Answers")]
    public void RevealAnswers() => Check(Machine?.RevealAnswers(), "Reveal Answers");

    [ContextMenu("Continue")]
    public void Continue() => Check(Machine?.Continue(), "Continue");

    [ContextMenu("Play Again")]
    public void PlayAgain() => BeginGame(GameState.GameOver, "Play Again");

    // Once the new questions are fetched the game may move on, exactly once: a click that lands
    // mid-fetch must not start a second one.
    private bool fetchingQuestions;

    /// <summary>
    /// Draws the game's questions from the host and moves the machine on: the first game from
    /// the lobby, another from the score screen. The lobby locks before the first game starts,
    /// so the room code stops meaning something a stranger can use once a game is under way.
    /// </summary>
    private async void BeginGame(GameState from, string move)
    {
        // The same refusal message covers no room, the wrong state and a fetch already under way.
        if (Machine == null || Machine.State != from || fetchingQuestions)
        {
            Check(false, move);
            return;
        }
        fetchingQuestions = true;
        try
        {
            // Topic is read once, so a topic picked mid-fetch cannot split the draw across two
            // topics.
            var topic = Topic;
            await MarkSeenQuestionsAsync(topic); // before the draw, so a fresh batch can exclude them
            questions = await hubClient.GetQuestionsAsync(topic, SettingsFiles.Options.QuestionsPerGame);
            seen.StartOverIfRepeated(topic, questions.Select(q => q.Id));
            finalQuestion = await hubClient.GetFinalQuestionAsync(topic);
            questionsTopic = topic;
            await speech.LoadAsync(questions.Append(finalQuestion));
            await WaitForGameSounds();
            if (from == GameState.Lobby)
            {
                // The room is locked only when leaving the lobby; Play Again keeps a room that is
                // already locked.
                await hubClient.LockRoomAsync();
            }
            // The room's expiry starts over with the game.
            Send(hubClient.ResetExpiryAsync());
            var perRound = SettingsFiles.Options.QuestionsPerRound;
            var hasFinal = SettingsFiles.Options.FinalQuestion;
            Check(from == GameState.Lobby
                ? Machine.StartGame(questions.Length, perRound, hasFinal)
                : Machine.PlayAgain(questions.Length, perRound, hasFinal), move);
        }
        catch (Exception e)
        {
            // Any failure leaves the machine where it was, so the start can be tried again. The
            // finally block clears the guard either way.
            Debug.LogException(e);
        }
        finally
        {
            fetchingQuestions = false;
        }
    }

    // Every question shown, per topic, so a topic exhausts before any is repeated; read back
    // from its own file.
    private SeenQuestions seen;
    // The topic the questions below were drawn from, frozen for the whole game.
    private string questionsTopic;

    /// <summary>Tells the server which questions of the topic were already shown, so the draw can leave them out.</summary>
    private async Task MarkSeenQuestionsAsync(string topic)
    {
        try
        {
            await hubClient.MarkQuestionsSeenAsync(seen.For(topic));
        }
        catch (HubException e)
        {
            // Only a hub refusal is shrugged off. Any other exception reaches BeginGame and stops
            // the start.
            Debug.LogWarning("[Game] The server didn't take the shown questions: " + e.Message);
        }
    }

    /// <summary>Marks the current question as shown, on disk.</summary>
    private void RememberShown()
    {
        // After a resume questionsTopic is null, so the restored Topic is used.
        seen.Add(questionsTopic ?? Topic, Current.Id);
        // The file is rewritten for every question shown.
        SeenQuestionsFile.Save(seen);
    }

    /// <summary>Holds the game while its voices and sounds finish loading; the screen says so, and nobody is playing.</summary>
    private async Awaitable WaitForGameSounds()
    {
        if (!tvAudio.GameSoundsReady)
        {
            gameView.ShowMessage("Loading…");
            await tvAudio.WaitForGameSounds();
        }
    }

    /// <summary>Fake answers in their own place, to watch the blocks and the reveal without typing on several phones.</summary>
    public IEnumerable<(string Id, string Name, bool Connected, string Answer)> FakePlayers =>
        fakePlayerIds.Select(id => (id, players[id].Name, players[id].Connected, answers.AnswerOf(id)));

    public void AddFakePlayer()
    {
        fakePlayersAdded++;
        // The counter never goes back within a room, so ids stay unique even after a fake is
        // kicked; a new room starts again at fake-1.
        var id = $"fake-{fakePlayersAdded}";
        fakePlayerIds.Add(id);
        OnPlayerJoined(new PlayerInfo(id, $"Fake {fakePlayersAdded}"));
    }

    /// <summary>
    /// Sends a fake's own answer at the moments it comes due. The same OnInputReceived an
    /// actual phone's message lands on, so locking, the count on the TV, and the wait for
    /// everyone to answer happen exactly as for a real player.
    /// </summary>
    private void SendFakeAutoAnswers()
    {
        foreach (var (id, answer) in fakeAutoAnswers.Due(Time.time))
        {
            // A fake dropped with FakeDrop stays quiet until it rejoins.
            if (players.TryGetValue(id, out var player) && player.Connected)
            {
                FakeAnswer(id, answer);
            }
        }
    }

    public void FakeAnswer(string playerId, string answer) =>
        OnInputReceived(new ReceivedInput(playerId, "answer", answer, DateTimeOffset.UtcNow));
    /// <summary>
    /// The id must be in players, or the indexer throws.
    /// </summary>
    public void FakeDrop(string playerId) => OnPlayerDisconnected(new PlayerInfo(playerId, players[playerId].Name));
    public void FakeRejoin(string playerId) => OnPlayerReconnected(new PlayerInfo(playerId, players[playerId].Name));

    private void OnRoomCreated(string roomCode)
    {
        players.Clear();
        lobby = new Lobby();
        fakePlayerIds.Clear();
        fakePlayersAdded = 0;
        tally = null;
        // The server must have sent at least one topic. The first one is the default until the VIP
        // picks another.
        Topic = hubClient.Topics[0].Id;
        Machine = new GameStateMachine();
        Machine.StateChanged += OnStateChanged;
        LobbyChanged?.Invoke();
        tvAudio.PlayLobbyMusic();
        host.NewGame();
        // The first host line comes 15 s in, then one every 30 s from Update.
        nextLobbyLine = Time.time + LobbyFirstLineSeconds;
        Log($"Room {roomCode}: new game, {Machine.State}");
    }

    /// <summary>Dropped before anyone had joined, or a resume that turned out to have nothing: back to no game.</summary>
    private void OnRoomClosed()
    {
        // With no machine, Update idles and Check reports every move as refused.
        Machine = null;
        offlineSince = null;
        gameView.SetReconnecting(false);
        gameView.Hide();
        tvAudio.StopSpeaking();
        tvAudio.PlayLobbyMusic();
        Log("Room closed: no game");
    }

    private void OnStateChanged(GameState from, GameState to)
    {
        Log($"{from} → {to}" +
            (to == GameState.Question ? $" (round {Machine.Round + 1}/{Machine.RoundCount}, question {Machine.QuestionIndex + 1}/{Machine.QuestionCount})" : ""));

        // Every question put up counts as shown.
        if (to == GameState.Question || to == GameState.FinalQuestion)
        {
            RememberShown();
        }

        switch (to)
        {
            case GameState.RoundIntro:
                // Scores, tally, host state and the leader record reset only when a new game
                // starts, not between rounds.
                if (from == GameState.Lobby || from == GameState.GameOver)
                {
                    foreach (var player in players.Values)
                    {
                        player.Score = 0;
                    }
                    // NoTally clears the phones' tally: no label and no lines.
                    SendTally(NoTally);
                    host.NewGame();
                    previousLeaders = new List<string>();
                    tvAudio.StopSpeaking();
                    tvAudio.PlayGameStart();
                    tvAudio.SayHost(host.Pick(HostCommentary.GameStart));
                }
                // Round points always start over here; the scoreboard shows them beside the
                // totals.
                foreach (var player in players.Values)
                {
                    player.RoundScore = 0;
                }
                gameView.ShowRoundIntro(Machine.Round + 1, Multiplier);
                tvAudio.PlayInGameMusic();
                // Coming from the lobby or a finished game, PlayGameStart above already played, so
                // the round sting is left out.
                if (from != GameState.Lobby && from != GameState.GameOver)
                {
                    tvAudio.PlayRoundIntro();
                }
                tvAudio.SpeakRoundIntro(Machine.Round + 1);
                // Long enough to hear the round's name, whichever runs out last.
                moveOnAt = Time.time + Mathf.Max(SettingsFiles.Options.RoundIntroSeconds, tvAudio.SpeechSecondsLeft + AfterSpeechSeconds);
                Send(hubClient.SetScreenAsync("Waiting", WaitingData(GetReady)));
                break;

            case GameState.Question:
                answers = new QuestionAnswers(players.Keys);
                credits.Clear();
                // One shuffle: the TV and the phones show the same order.
                questions[Machine.QuestionIndex] = QuestionReplies.WithChoicesShuffled(Current, ChoiceRandom);
                // Order: one shuffle here, so the phones and the TV show the same list.
                shownItems = Current.Type == QuestionTypes.Order ? Shuffled(Current.Items) : new List<string>();
                questionEndsAt = Time.time + SettingsFiles.Options.TimeToAnswer;
                gameView.ShowQuestion(Machine.Round + 1, Machine.RoundCount, Machine.QuestionInRound + 1,
                    Machine.QuestionsPerRound, Multiplier,
                    TvQuestionText(), SettingsFiles.Options.TimeToAnswer, TvQuestionDetail(), TvChoices());
                gameView.ShowAnswered(AnsweredRows());
                // The whoosh is the question arriving, and covers the screen's own fade-in.
                tvAudio.PlayInGameMusic();
                tvAudio.PlayWhoosh();
                tvAudio.StartTicking(SettingsFiles.Options.TimeToAnswer);
                tvAudio.Speak(speech.For(Current));
                if (FakePlayersAnswerThemselves)
                {
                    fakeAutoAnswers.Plan(fakePlayerIds, FakeRightReply(), Time.time, FakeWrongReply());
                }
                OpenQuestion();
                // Saved when each question opens, so a resume comes back to it; GameOver deletes
                // the save.
                SaveGame(atFinal: false);
                break;

            case GameState.Reveal:
                moveOnAt = Time.time + SettingsFiles.Options.RevealSeconds;
                answers.Close();
                // The answers are closed first, and the credits must be filled before ScoreAnswer
                // reads them through Credit.
                credits = Credits();
                // ToList runs ScoreAnswer right here, once per player. ScoreAnswer adds to the
                // scores, so enumerating a lazy query a second time would count the points twice.
                var lines = players
                    .Select(p => ScoreAnswer(p.Key, p.Value))
                    .ToList();
                gameView.ShowReveal(TvQuestionText(), QuestionReplies.Shown(Current), lines);
                tvAudio.StopSpeaking();
                // The outcome is already on the TV: the verdict and who got it.
                var correct = players.Keys.Count(id => Credit(id) >= 1);
                tvAudio.PlayReveal(players.Count, correct);
                tvAudio.SayHost(host.Pick(HostCommentary.AfterReveal(players.Count, correct)));
                // Each phone shows its own verdict while the TV reveals.
                foreach (var player in players.Keys)
                {
                    SendTo(player, "Results", ResultsData(player));
                }
                break;

            case GameState.Scoreboard:
                moveOnAt = Time.time + SettingsFiles.Options.ScoreboardSeconds;
                gameView.ShowScoreboard($"Scores after Round {Machine.Round + 1}", Standings(), false, 1, null, true);
                tvAudio.PlayWhoosh();
                // The race comment runs before previousLeaders is updated inside it.
                SayRaceComment();
                SendTally(CurrentTally($"After Round {Machine.Round + 1}"));
                Send(hubClient.SetScreenAsync("Waiting", WaitingData(ScoresUp)));
                break;

            case GameState.FinalIntro:
            case GameState.FinalWager:
            case GameState.FinalQuestion:
            case GameState.FinalReveal:
                OnFinalStateChanged(to);
                break;

            case GameState.GameOver:
                SavedGame.Delete();
                // The Final's answer, when the game had one.
                finalAnswer = from == GameState.FinalReveal ? QuestionReplies.Shown(finalQuestion) : null;
                // The steps come from the current ranks. gameOverStep starts at -1 because
                // ShowNextGameOverStep increments first.
                gameOverSteps = GameOverReveal.Steps(Standings().Select(l => l.Rank));
                gameOverStep = -1;
                ShowNextGameOverStep();
                // The reveal runs on the TV alone: nothing is asked of the phones.
                Send(hubClient.ResetExpiryAsync());
                break;
        }
    }

    private List<int> gameOverSteps = new();    // 1-based ranks looked up in the order the reveal names them, last place first, ties at once
    private int gameOverStep;

    /// <summary>Shows the next band of places, last place first; the winners close the reveal.</summary>
    private void ShowNextGameOverStep()
    {
        gameOverStep++;
        var standings = Standings();
        var rank = gameOverSteps[gameOverStep];
        // Ties share rank 1, so this counts everyone who shares the win.
        var winners = standings.Count(l => l.Rank == 1);
        gameView.ShowScoreboard("Final scores", standings, true, rank, finalAnswer, gameOverStep == 0);
        // Each step stays up for a few beats.
        moveOnAt = Time.time + SettingsFiles.Options.FinalRevealSeconds;
        if (rank > 1)
        {
            if (gameOverStep > 0)
            {
                tvAudio.PlayWhoosh();
            }
            // Count - 2 is the step just before the winners. With a single step, where everyone
            // ties, it never matches and no count is spoken.
            if (gameOverStep == gameOverSteps.Count - 2)
            {
                tvAudio.SpeakWinners(winners); // announces how many share the win, just before it is shown
                // moveOnAt is pushed out so the spoken count finishes, plus a half-second beat.
                moveOnAt = Mathf.Max(moveOnAt, Time.time + tvAudio.SpeechSecondsLeft + AfterSpeechSeconds);
            }
        }
        else
        {
            // The winners: music, fanfare, and the last tally.
            tvAudio.PlayGameOverMusic();
            tvAudio.PlayWinner();
            SendTally(CurrentTally("Final scores"));
            // The phones get the GameOver screen only once the winners are on the TV.
            SendRoomScreen();
        }
    }

    /// <summary>The board between rounds: the host's comment on the race, and a sting when the lead changes hands.</summary>
    private void SayRaceComment()
    {
        var table = players.ToDictionary(p => p.Key, p => p.Value.Score);
        tvAudio.SayHost(host.Pick(HostCommentary.OnScoreboard(table, previousLeaders)));
        var leaders = HostCommentary.Leaders(table);
        // The first board of a game has no previous leaders and so no sting. Leaders are compared
        // as ordered lists.
        if (previousLeaders.Count > 0 && !leaders.SequenceEqual(previousLeaders))
        {
            tvAudio.PlayLeaderChange();
        }
        previousLeaders = leaders;
    }

    private void OnPlayerJoined(PlayerInfo player)
    {
        // A join with an id already in the room replaces that player, and their score starts again
        // at 0.
        players[player.PlayerId] = new Player { Name = player.Name };
        lobby.Join(player.PlayerId, player.Name);
        tvAudio.PlayPlayerJoin();
        OnLobbyChanged();
    }

    private void OnPlayerDisconnected(PlayerInfo player)
    {
        // Ids not in the room, such as kicked players, are ignored.
        if (!players.TryGetValue(player.PlayerId, out var p))
        {
            return;
        }
        p.Connected = false;
        lobby.Disconnect(player.PlayerId);
        OnLobbyChanged();
        // A vanished player no longer needs to answer.
        EndQuestionIfAllAnswered();
        // The same goes for a wager who drops connection in the Final.
        EndWagersIfAllIn();
    }

    private void OnPlayerReconnected(PlayerInfo player)
    {
        if (!players.TryGetValue(player.PlayerId, out var p))
        {
            return;
        }
        p.Connected = true;
        lobby.Reconnect(player.PlayerId);
        ResendScreen(player.PlayerId);
        OnLobbyChanged();
        // The tally is sent again, since the phone may have missed updates while it was away.
        if (tally != null)
        {
            Send(hubClient.SetTallyAsync(tally));
        }
    }

    private void OnLobbyChanged()
    {
        LobbyChanged?.Invoke();
        SendRoomScreen();
    }

    private void SendRoomScreen()
    {
        switch (Machine?.State)
        {
            case GameState.Lobby:
                Send(hubClient.SetScreenAsync("Lobby", LobbyData()));
                break;
            case GameState.GameOver:
                Send(hubClient.SetScreenAsync("GameOver", GameOverData()));
                break;
        }
    }

    // The VIP's way to pick a theme.
    private void PickTopic(string topic)
    {
        Topic = topic;
        Log("Topic " + topic);
        OnLobbyChanged();
    }

    /// <summary>The host's kick control from the TV, in the lobby alone; the phone's kick button is the VIP's.</summary>
    public void KickFromTv(string playerId)
    {
        // Ids not in the room and states other than the lobby are ignored.
        if (Machine?.State == GameState.Lobby && players.ContainsKey(playerId))
        {
            Kick(playerId);
        }
    }

    /// <summary>Takes a player out of the lobby; their phone drops back to the room code screen.</summary>
    private void Kick(string playerId)
    {
        // Remove returns false for a real player, so only real players are removed on the hub;
        // fakes exist only here.
        if (!fakePlayerIds.Remove(playerId))
        {
            Send(hubClient.RemovePlayerAsync(playerId));
        }
        players.Remove(playerId);
        lobby.Remove(playerId);
        Log("Kicked " + playerId);
        OnLobbyChanged();
    }
    // Puts a player's phone back on the screen the game is on, on reconnect or when the link
    // to the hub comes back.
    private void ResendScreen(string playerId)
    {
        switch (Machine?.State)
        {
            case GameState.Lobby:
                SendTo(playerId, "Lobby", LobbyData());
                break;
            case GameState.GameOver:
                SendTo(playerId, "GameOver", GameOverData());
                break;
            case GameState.Question:
            case GameState.FinalQuestion:
                if (answers.HasAnswered(playerId))
                {
                    SendTo(playerId, "Waiting", WaitingData(AnswerLocked));
                }
                else
                {
                    SendTo(playerId, "Question", QuestionData());
                }
                break;
            case GameState.Reveal:
                // The verdict, not the blocks: the reveal is settled by the time anyone gets back here.
                SendTo(playerId, "Results", ResultsData(playerId));
                break;
            case GameState.Scoreboard:
                SendTo(playerId, "Waiting", WaitingData(ScoresUp));
                break;
            case GameState.RoundIntro:
                SendTo(playerId, "Waiting", WaitingData(GetReady));
                break;
            case GameState.FinalIntro:
            case GameState.FinalWager:
            case GameState.FinalReveal:
                ResendFinalScreen(playerId);
                break;
        }
    }
    // The link to the hub is down: the clocks freeze until it is back.
    private void OnConnectionLost()
    {
        if (Machine == null)
        {
            return;
        }
        offlineSince = Time.time;
        gameView.SetReconnecting(true);
    }

    // When we are back (com back online, etc)
    private void OnHostRejoined()
    {
        // This does nothing unless a loss was recorded, which happens only while a game exists.
        if (offlineSince is not float went)
        {
            return;
        }
        // For example, down at 100.0 s and back at 112.5 s moves each deadline 12.5 s later.
        var away = Time.time - went;
        // Nobody's clock ran out during the outage.
        questionEndsAt += away;
        moveOnAt += away;
        offlineSince = null;
        gameView.SetReconnecting(false);
        // The TV screen was never torn down, but every phone has to be put back where it is.
        foreach (var playerId in players.Keys)
        {
            // SendTo leaves the fake ids out.
            ResendScreen(playerId);
        }
        // And the tally, which the hub may no longer hold.
        if (tally != null)
        {
            Send(hubClient.SetTallyAsync(tally));
        }
    }


    private void OnInputReceived(ReceivedInput input)
    {
        switch (input.Kind)
        {
            case "answer":
                TakeAnswer(input);
                break;
            case "wager":
                TakeWager(input.PlayerId, input.Value);
                break;
            case "leave":
                // Any player may walk out of the lobby.
                if (Machine?.State == GameState.Lobby && players.ContainsKey(input.PlayerId))
                {
                    Kick(input.PlayerId);
                }
                break;
            default:
                // The rest of these belong to the VIP alone.
                if (input.PlayerId != lobby.Vip)
                {
                    Log($"Ignored \"{input.Kind}\" from {input.PlayerId}: not the VIP");
                    break;
                }
                switch (input.Kind)
                {
                    case "start":
                        // Not while the lobby is short of players.
                        if (Machine?.State == GameState.Lobby && lobby.StartBlockedBy(SettingsFiles.Options.MinPlayersToStart) == null)
                        {
                            StartGame();
                        }
                        break;
                    case "kick":
                        // The VIP's own seat cannot be kicked; it has to leave.
                        if (Machine?.State == GameState.Lobby && input.Value != lobby.Vip && players.ContainsKey(input.Value))
                        {
                            Kick(input.Value);
                        }
                        break;
                    case "topic":
                        // Only a topic the server listed is accepted.
                        if (Machine?.State == GameState.Lobby && Topics.Any(t => t.Id == input.Value))
                        {
                            PickTopic(input.Value);
                        }
                        break;
                    case "playAgain":
                        // PlayAgain checks the GameOver state itself.
                        PlayAgain();
                        break;
                }
                break;
        }
    }

    /// <summary>Records one player's answer, and ends the question once everyone has given one.</summary>
    private void TakeAnswer(ReceivedInput input)
    {
        // When Take refuses an answer, the phone gets no locked-in message and the TV count stays
        // the same.
        if (Machine?.State is not (GameState.Question or GameState.FinalQuestion)
            || !answers.Take(input.PlayerId, input.Value, input.ReceivedAt))
        {
            return;
        }
        SendTo(input.PlayerId, "Waiting", WaitingData(AnswerLocked));
        gameView.ShowAnswered(AnsweredRows());
        tvAudio.PlayAnswerIn();
        EndQuestionIfAllAnswered();
    }

    /// <summary>Reveals the answers once every connected player has answered.</summary>
    private void EndQuestionIfAllAnswered()
    {
        // A pattern test binds tighter than &&, so this reads as: the state is one of the two, and
        // every connected player has answered.
        if (Machine?.State is GameState.Question or GameState.FinalQuestion
            && answers.AllAnswered(players.Where(p => p.Value.Connected).Select(p => p.Key)))
        {
            tvAudio.PlayAllIn();
            Machine.RevealAnswers();
        }
    }

    // The answers are timed from when the server says the question opened; the TV's own timer
    // doesn't wait for it.
    private async void OpenQuestion()
    {
        // The answer set is captured before the await. If this question closes and a new one
        // starts before the server replies, the opening time still lands on the set it was asked
        // for, not on the next question's.
        var opening = answers;
        try
        {
            // If the call throws, OpenedAt stays unset, and the TV's timer runs regardless.
            opening.OpenedAt = await hubClient.SetScreenAsync("Question", QuestionData());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private GameView.RevealLine ScoreAnswer(string playerId, Player player)
    {
        var s = answers.Score(
            playerId,
            Credit(playerId),
            SettingsFiles.Options.TimeToAnswer,
            Machine.Round,
            SettingsFiles.Scoring);
        player.Score += s.Points;
        player.RoundScore += s.Points;
        var reply = answers.AnswerOf(playerId);
        if (reply != null)
        {
            reply = ShowReply(reply);
        }
        if (reply != null && hubClient.FilterProfanity)
        {
            // What a player typed is masked before the TV shows it.
            reply = ProfanityFilter.Mask(reply);
        }
        return new GameView.RevealLine
        {
            Name = player.Name,
            Seat = lobby.SeatOf(playerId),
            Typed = reply,
            Correct = IsCorrect(playerId),
        };
    }

    /// <summary>How much each player's reply is worth: 1 right, 0 wrong; a number counts when exact, an order when whole.</summary>
    private Dictionary<string, double> Credits()
    {
        // Each branch keys by who replied. Players with no reply are absent, and Credit reads them
        // as 0.
        if (Current.Type == QuestionTypes.Number)
        {
            // Number questions need a Number; Value on a null throws.
            return PartialCredit.ByExactNumber(answers.Replies, Current.Number.Value);
        }
        if (Current.Type == QuestionTypes.Order)
        {
            // Whole-order only.
            return answers.Replies.ToDictionary(
                r => r.Key,
                r => PartialCredit.ByWholeOrder(QuestionReplies.OrderItems(shownItems, r.Value), Current.Items));
        }
        return answers.Replies.ToDictionary(
            r => r.Key,
            r => answers.IsCorrect(r.Key, QuestionReplies.Accepted(Current)) ? 1.0 : 0.0);
    }

    private double Credit(string playerId) => credits.TryGetValue(playerId, out var c) ? c : 0;

    /// <summary>The reply in its on-screen form: items joined with arrows, and the rest untouched.</summary>
    private string ShowReply(string reply) => Current.Type == QuestionTypes.Order
        ? QuestionReplies.OrderItems(shownItems, reply) is { } items ? string.Join(" → ", items) : reply
        : QuestionReplies.Show(Current, reply);

    private static List<string> Shuffled(IReadOnlyList<string> items)
    {
        // Callers must pass at least two distinct items. With no items, one item, or all alike,
        // every ordering equals the input and the loop never ends. FakeWrongReply relies on the
        // result never matching the true order.
        var result = items.ToList();
        while (result.SequenceEqual(items)) // no shuffle ever hands the question back as it was
        {
            result = items.OrderBy(_ => UnityEngine.Random.value).ToList();
        }
        return result;
    }

    /// <summary>The reply an auto-answering fake writes when it means to be right.</summary>
    public string FakeRightReply() => Current.Type == QuestionTypes.Order
        ? QuestionReplies.OrderReply(shownItems, Current.Items)
        : QuestionReplies.Accepted(Current)[0];

    /// <summary>The reply an auto-answering fake writes when it means to be wrong.</summary>
    public string FakeWrongReply() => Current.Type == QuestionTypes.Order
        ? QuestionReplies.OrderReply(shownItems, shownItems) // the shown order, which isn't the right order
        : QuestionReplies.Wrong(Current);

    /// <summary>Builds the round's tally from the room's own scores, ranked like the scoreboard.</summary>
    private Tally CurrentTally(string label) => new(
        label,
        Ranking.Rank(players, p => p.Value.Score)
            .Select(r => new TallyLine(r.Place, r.Item.Key, r.Item.Value.Name, r.Item.Value.Score))
            .ToList());

    /// <summary>Remembers the latest tally and sends it to every phone in the room.</summary>
    private void SendTally(Tally next)
    {
        // The tally is stored before sending, so a reconnect or a rejoin of the host resends the
        // latest one.
        tally = next;
        // The server keeps it too, so a phone wandering off and back during the round can fetch it.
        Send(hubClient.SetTallyAsync(tally));
    }

    private List<GameView.ScoreboardLine> Standings() => Ranking.Rank(players, p => p.Value.Score)
        .Select(r => new GameView.ScoreboardLine
        {
            Rank = r.Place,
            Name = r.Item.Value.Name, Seat = lobby.SeatOf(r.Item.Key), Total = r.Item.Value.Score,
            RoundScore = r.Item.Value.RoundScore,
        })
        .ToList();

    /// <summary>
    /// Any credit above 0 counts as right on the phones and in the reveal; the Final's settlement
    /// needs a full 1.
    /// </summary>
    private bool IsCorrect(string playerId) => Credit(playerId) > 0;

    private Dictionary<string, object> QuestionData()
    {
        var data = new Dictionary<string, object>
        {
            ["question"] = Current.Question,
            ["type"] = Current.Type,
            ["seconds"] = AnswerSeconds,
            ["secondsLeft"] = Math.Round(Math.Max(0f, questionEndsAt - Time.time), 1),
        };
        // Each type adds only its own fields; trueFalse adds none.
        if (Current.Type == QuestionTypes.Choice)
        {
            data["choices"] = Current.Choices;
        }
        if (Current.Type == QuestionTypes.Number)
        {
            // A missing unit is sent as an empty string, and a null Decades is sent as false.
            data["unit"] = Current.Unit ?? "";
            data["min"] = Current.Min;
            data["max"] = Current.Max;
            data["scale"] = Current.Scale;
            data["step"] = Current.SliderStep;
            data["decades"] = Current.Decades == true;
        }
        if (Current.Type == QuestionTypes.Order)
        {
            data["items"] = shownItems;
        }
        return data;
    }

    /// <summary>The question as the host reads it out: a true or false question is marked as one.</summary>
    private string TvQuestionText() => Current.Type == QuestionTypes.TrueFalse
        ? "True or false? " + Current.Question
        : Current.Question;

    /// <summary>Order questions show their items on the TV, in the shown order. Other types need nothing here.</summary>
    private string TvQuestionDetail() =>
        Current.Type == QuestionTypes.Order ? string.Join("  ·  ", shownItems) : null;

    // Everyone on show at the table, and a mark for whoever has answered.
    private List<(string Name, int Seat, bool Answered)> AnsweredRows() => players
        .Select(p => (p.Value.Name, lobby.SeatOf(p.Key), answers.HasAnswered(p.Key)))
        .ToList();

    /// <summary>Choice questions get their answers drawn out on the TV, in the same order as the phones.</summary>
    private IReadOnlyList<string> TvChoices() =>
        Current.Type == QuestionTypes.Choice ? Current.Choices : null;

    private Dictionary<string, object> LobbyData() => new()
    {
        ["maxPlayers"] = SettingsFiles.Options.MaxPlayers,
        ["startBlockedBy"] = lobby.StartBlockedBy(SettingsFiles.Options.MinPlayersToStart),
        ["players"] = lobby.Members.Select(m => new Dictionary<string, object>
        {
            ["id"] = m.Id,
            ["name"] = m.Name,
            ["connected"] = m.Connected,
            ["vip"] = m.Id == lobby.Vip,
            ["seat"] = m.Seat,
        }).ToList(),
        ["topics"] = Topics,
        ["topic"] = Topic,
    };

    private Dictionary<string, object> ResultsData(string playerId)
    {
        var data = new Dictionary<string, object>
        {
            ["correct"] = IsCorrect(playerId),
            // The shown answer either way, so a player who typed it short is told the fuller truth.
            ["answer"] = QuestionReplies.Shown(Current),
        };
        if (Current.Type == QuestionTypes.Order)
        {
            // An order question also shows the order itself.
            data["order"] = Current.Items;
        }
        return data;
    }

    // The phone's last screen, which knows who the VIP is.
    private Dictionary<string, object> GameOverData() => new()
    {
        ["vipId"] = lobby.Vip,
    };

    private static Dictionary<string, object> WaitingData(string message) => new()
    {
        ["message"] = message,
    };

    private void SendTo(string playerId, string screen, Dictionary<string, object> data)
    {
        if (!fakePlayerIds.Contains(playerId))
        {
            // Fake ids are never sent to the hub.
            Send(hubClient.SetScreenForAsync(playerId, screen, data));
        }
    }

    /// <summary>
    /// This is async void, so callers never wait. A failed send is logged and play goes on.
    /// </summary>
    private static async void Send(Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>Complains in the Console when a move was refused, with no room or in the state the game is in.</summary>
    private void Check(bool? moved, string move)
    {
        // A null result means there was no machine, and it is logged as a refusal.
        if (moved == true)
        {
            return;
        }
        Log(Machine == null ? $"{move} refused: no room" : $"{move} refused in {Machine.State}");
    }

    private static void Log(string message) => Debug.Log("[Game] " + message);
}
