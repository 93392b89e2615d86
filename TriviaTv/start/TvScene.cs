/*
 * Builds the TV console's whole UI in code and returns its root: a "Canvas" object that carries
 * every controller script, with the menu, options, lobby and game panels, the caption box and the
 * press sprite beneath it. Helpers such as Panel, Text, NewButton, NewSlider, NewToggle and Column
 * each make one themed element, parent it and return the piece a script needs, and Place sets it
 * as an offset from its parent's centre. Wire fills the scripts' fields by name through reflection
 * only once every piece exists, so scripts that point at one another can be wired in any order. If
 * a script renames a field, Build throws.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The TV console's scene, built in code the way the editor's scene holds it: one root canvas with the
/// always-active components, the panels they show and hide, and every serialized field pointing at its
/// object. Graphics start in the regular theme's colours, so an edition's theme has colours to rename.
/// </summary>
public static class TvScene
{
    /// <summary>
    /// A default-constructed theme; TvColours.Parse turns its colour strings into the starting
    /// colour of every graphic.
    /// </summary>
    private static readonly EditionTheme Regular = new();

    public static GameObject Build()
    {
        var root = new GameObject("Canvas");
        Image(root, Regular.Background);
        root.AddComponent<Camera>().backgroundColor = TvColours.Parse(Regular.Background);
        // The root is active, so each script added here wakes at once, before Wire has set its
        // fields.
        var hubClient = root.AddComponent<HubClient>();
        var gameController = root.AddComponent<GameController>();
        var gameView = root.AddComponent<GameView>();
        var tvAudio = root.AddComponent<TvAudio>();
        root.AddComponent<TvTheme>();
        var mainMenu = root.AddComponent<MainMenu>();
        var optionsMenu = root.AddComponent<OptionsMenu>();
        var roomDisplay = root.AddComponent<RoomDisplay>();
        var subtitles = root.AddComponent<Subtitles>();
        root.AddComponent<EventSystem>();

        // The menu.
        var menu = Panel("MenuPanel", root, true);
        // Offsets are measured from the panel's centre, so the title's 1600×240 box sits 300 above
        // it.
        Text("TitleText", menu, "Trivia", 180, Regular.Accent, 0, 300, 1600, 240);
        // The buttons are 100 tall and 120 apart (100, -20, -140, -260), which leaves a 20-unit
        // gap between them.
        var create = NewButton("CreateLobbyButton", menu, "Create Lobby", 100);
        var resume = NewButton("ResumeButton", menu, "Resume", -20);
        var options = NewButton("OptionsButton", menu, "Options", -140);
        var quit = NewButton("QuitButton", menu, "Quit", -260);
        var notice = Text("MenuNotice", menu, "", 40, Regular.SoftText, 0, -380, 1600, 80);

        // The options.
        var optionsPanel = Panel("OptionsPanel", root, false);
        // Rows step 90 down from y = 420, so row 0 is at 420, row 4 at 60 and row 8 at -300;
        // toggles use the same rows.
        var (questions, questionsValue) = NewSlider("QuestionsSlider", optionsPanel, "Questions per round", 0);
        var (rounds, roundsValue) = NewSlider("RoundsSlider", optionsPanel, "Rounds", 1);
        var (time, timeValue) = NewSlider("TimeSlider", optionsPanel, "Time to answer", 2);
        var final = NewToggle("FinalToggle", optionsPanel, "Final Question", 3);
        var revert = NewButton("RevertButton", optionsPanel, "Revert to defaults", -100);
        var (sound, soundValue) = NewSlider("SoundSlider", optionsPanel, "Master volume", 4);
        // The one range OptionsMenu leaves to the scene: ten steps of volume.
        sound.wholeNumbers = true;
        // With whole numbers on and the minimum left at 0, the slider gives the eleven values 0 to
        // 10.
        sound.maxValue = 10;
        var (music, musicValue) = NewSlider("MusicSlider", optionsPanel, "Music", 5);
        var (effects, effectsValue) = NewSlider("EffectsSlider", optionsPanel, "Effects", 6);
        var (voice, voiceValue) = NewSlider("VoiceSlider", optionsPanel, "Voice", 7);
        var filter = NewToggle("FilterToggle", optionsPanel, "Profanity filter", 8);
        var back = NewButton("BackButton", optionsPanel, "Back", -420);

        // The lobby: the code, how to join, the topics and the players.
        var lobby = Panel("LobbyPanel", root, false);
        // The lobby splits at the centre: the join details sit on the left at x = -480, and the
        // topics and players on the right at x = 480.
        var roomCode = Text("RoomCodeText", lobby, "", 160, Regular.Accent, -480, 330, 800, 200);
        var qr = new GameObject("QrImage").AddComponent<RawImage>();
        Place(qr.gameObject, lobby, -480, -80, 420, 420);
        var howToJoin = Text("HowToJoinText", lobby, "", 40, Regular.Text, -480, 180, 860, 120);
        var topics = Text("TopicListText", lobby, "", 44, Regular.Text, 480, 340, 800, 300);
        var players = Text("PlayersText", lobby, "", 64, Regular.Text, 480, 140, 800, 140);
        // The columns are measured from the panel's top-left corner: the left one spans x 100 to
        // 900 and the right one 1000 to 1800.
        var lobbyLeft = Column("LeftColumn", lobby, 100);
        var lobbyRight = Column("RightColumn", lobby, 1000);
        var backToMenu = NewButton("BackToMenuButton", lobby, "Back to Menu", -460);
        // These scripts go on the lobby panel, which is inactive, so they stay asleep until it is
        // shown, and by then their fields are set. MainMenu also gets the same back button below.
        Wire(lobby.AddComponent<LobbyList>(), ("hubClient", hubClient), ("gameController", gameController),
            ("listText", players), ("leftColumn", lobbyLeft), ("rightColumn", lobbyRight), ("backToMenuButton", backToMenu));
        Wire(lobby.AddComponent<TopicListDisplay>(), ("gameController", gameController), ("listText", topics));

        // The game: the card text, its header and timer, two columns of rows and the final answer.
        var game = Panel("GamePanel", root, false);
        var fade = game.AddComponent<CanvasGroup>();
        var gameText = Stretched(Text("GameText", game, "", 72, Regular.Text, 0, 0, 0, 0));
        var header = Text("HeaderText", game, "", 44, Regular.SoftText, 0, 480, 1800, 80);
        var timerBar = Image(new GameObject("TimerBar"), Regular.Track);
        timerBar.transform.SetParent(game.transform, false);
        var timerFill = Stretched(Image(new GameObject("TimerFill"), Regular.Accent));
        timerFill.transform.SetParent(timerBar.transform, false);
        // The seconds sit beside the bar, and hide with it.
        var timerText = Text("TimerText", timerBar.gameObject, "", 72, Regular.Text, 0, 0, 160, 100);
        // The text is anchored to the middle of the bar's right edge, so it follows that edge
        // whatever the bar's width.
        timerText.rectTransform.anchorMin = timerText.rectTransform.anchorMax = new Vector2(1, 0.5f);
        // Placed 130 to the right with a width of 160, the text runs from 50 to 210 beyond the
        // bar's end.
        timerText.rectTransform.anchoredPosition = new Vector2(130, 0);
        var gameLeft = Stretched(Text("LeftColumn", game, "", 52, Regular.Text, 0, 0, 0, 0));
        // Moving one column's right anchor, and the other's left anchor, to 0.5 splits the game
        // panel into halves.
        gameLeft.rectTransform.anchorMax = new Vector2(0.5f, 1);
        var gameRight = Stretched(Text("RightColumn", game, "", 52, Regular.Text, 0, 0, 0, 0));
        gameRight.rectTransform.anchorMin = new Vector2(0.5f, 0);
        var finalAnswer = Text("FinalAnswerText", game, "", 72, Regular.Text, 0, 0, 0, 0);
        var mainMenuButton = NewButton("MainMenuButton", game, "Main Menu", -440);

        // The host's captions.
        var box = Image(new GameObject("SubtitleBox"), Regular.Panel);
        // The box hangs off the root rather than a panel, so switching panels never hides it.
        // Because it is added after the panels, it draws above them.
        Place(box.gameObject, root, 0, -420, 1400, 120);
        var subtitle = Stretched(Text("SubtitleText", box.gameObject, "", 44, Regular.Text, 0, 0, 0, 0));

        // A player's press, popped on the TV.
        var press = new GameObject("PressSprite");
        // As the root's last child, this object comes after the panels and the caption box in draw
        // order.
        press.transform.SetParent(root.transform, false);
        Wire(press.AddComponent<PressFeedback>(), ("hubClient", hubClient));

        // Cross-wiring waits until now because the controllers point at one another and at pieces
        // from several panels.
        Wire(gameController, ("gameView", gameView), ("tvAudio", tvAudio), ("hubClient", hubClient));
        Wire(gameView, ("lobbyPanel", lobby), ("gamePanel", game), ("gameText", gameText), ("gamePanelFade", fade),
            ("headerText", header), ("timerBar", timerBar.gameObject), ("timerFill", timerFill), ("timerText", timerText),
            ("leftColumn", gameLeft), ("rightColumn", gameRight), ("finalAnswerText", finalAnswer),
            ("mainMenuButton", mainMenuButton.gameObject));
        // Missing art: the two effects are silent placeholders.
        Wire(tvAudio, ("click", AudioClip.Create("click", 4410, 1, 44100, false)),
            ("playerJoin", AudioClip.Create("playerJoin", 4410, 1, 44100, false)), ("subtitles", subtitles));
        // MainMenu gets both ways back: the lobby's back button, which it shares with LobbyList,
        // and the game panel's Main Menu button.
        Wire(mainMenu, ("hubClient", hubClient), ("menuPanel", menu), ("lobbyPanel", lobby),
            ("createLobbyButton", create), ("resumeButton", resume), ("quitButton", quit), ("menuNotice", notice),
            ("backToMenuButton", backToMenu), ("gameOverMenuButton", mainMenuButton));
        // Each slider comes with the value text that NewSlider made beside it. The names must
        // match OptionsMenu's fields exactly, or Wire throws.
        Wire(optionsMenu, ("menuPanel", menu), ("optionsPanel", optionsPanel), ("optionsButton", options),
            ("backButton", back), ("questionsSlider", questions), ("questionsValueText", questionsValue),
            ("roundsSlider", rounds), ("roundsValueText", roundsValue), ("timeSlider", time), ("timeValueText", timeValue),
            ("finalToggle", final), ("revertButton", revert), ("soundSlider", sound), ("soundValueText", soundValue),
            ("filterToggle", filter), ("musicSlider", music), ("musicValueText", musicValue),
            ("effectsSlider", effects), ("effectsValueText", effectsValue), ("voiceSlider", voice),
            ("voiceValueText", voiceValue));
        Wire(roomDisplay, ("hubClient", hubClient), ("roomCodeText", roomCode), ("qrImage", qr),
            ("howToJoinText", howToJoin));
        Wire(subtitles, ("box", box.gameObject), ("text", subtitle));
        return root;
    }

    /// <summary>What the Inspector does: sets a script's serialized fields, private ones included.</summary>
    private static void Wire(Component component, params (string Field, object Value)[] fields)
    {
        // GetField with NonPublic finds private fields declared on the runtime type itself, but
        // not private fields of a base class, and such a name throws MissingFieldException.
        // SetValue throws ArgumentException when the value does not fit the field's type.
        foreach (var (field, value) in fields)
            (component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
             ?? throw new MissingFieldException(component.GetType().Name, field)).SetValue(component, value);
    }

    /// <summary>A full-screen panel on the panel colour.</summary>
    private static GameObject Panel(string name, GameObject parent, bool active)
    {
        var panel = Stretched(Image(new GameObject(name), Regular.Panel)).gameObject;
        panel.transform.SetParent(parent.transform, false);
        // The active state is set before Panel returns, so scripts later added to a hidden panel
        // do not wake until it is shown.
        panel.SetActive(active);
        return panel;
    }

    private static Image Image(GameObject gameObject, string colour)
    {
        var image = gameObject.AddComponent<Image>();
        image.color = TvColours.Parse(colour);
        return image;
    }

    private static TMP_Text Text(string name, GameObject parent, string text, float size, string colour,
        float x, float y, float width, float height)
    {
        var label = new GameObject(name).AddComponent<TextMeshProUGUI>();
        Place(label.gameObject, parent, x, y, width, height);
        label.text = text;
        label.fontSize = size;
        label.color = TvColours.Parse(colour);
        label.alignment = TextAlignmentOptions.Center;
        return label;
    }

    /// <summary>A lobby column, hung from the top edge so LobbyList can place it between its lines.</summary>
    private static TMP_Text Column(string name, GameObject parent, float left)
    {
        var column = Text(name, parent, "", 44, Regular.Text, 0, 0, 800, 390);
        var rect = column.rectTransform;
        // Anchors and pivot all sit at the parent's top-left, so (left, -425) puts the column's
        // corner 425 below the top. With a height of 390, the column ends 815 down.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(left, -425);
        // Lines start at that corner instead of being centred in the tall box.
        column.alignment = TextAlignmentOptions.TopLeft;
        return column;
    }

    /// <summary>A button: its Image is the target graphic, and its label sits under it.</summary>
    private static Button NewButton(string name, GameObject parent, string label, float y)
    {
        var image = Image(new GameObject(name), Regular.Accent);
        Place(image.gameObject, parent, 0, y, 560, 100);
        var button = image.gameObject.AddComponent<Button>();
        // The accent image is both the button's look and the graphic that its states tint.
        button.targetGraphic = image;
        Stretched(Text("Label", image.gameObject, label, 48, Regular.TextOnAccent, 0, 0, 0, 0));
        return button;
    }

    /// <summary>A labelled slider with its well, fill and handle, and the value shown beside it.</summary>
    private static (Slider, TMP_Text) NewSlider(string name, GameObject parent, string label, int row)
    {
        // For example, row 7 works out to 420 - 630 = -210.
        var y = 420 - row * 90;
        // The label spans x -800 to -200, the slider -100 to 500, and the value text 520 to 720.
        Text(name + "Label", parent, label, 40, Regular.SoftText, -500, y, 600, 80);
        var slider = new GameObject(name).AddComponent<Slider>();
        Place(slider.gameObject, parent, 200, y, 600, 40);
        Stretched(Image(new GameObject("Background"), Regular.Track)).transform.SetParent(slider.transform, false);
        Stretched(Image(new GameObject("Fill"), Regular.Accent)).transform.SetParent(slider.transform, false);
        Image(new GameObject("Handle"), Regular.Text).transform.SetParent(slider.transform, false);
        return (slider, Text(name + "Value", parent, "", 40, Regular.Text, 620, y, 200, 80));
    }

    /// <summary>A labelled toggle: an Image ring as its target graphic and an Image mark as its graphic.</summary>
    private static Toggle NewToggle(string name, GameObject parent, string label, int row)
    {
        var y = 420 - row * 90;
        Text(name + "Label", parent, label, 40, Regular.SoftText, -500, y, 600, 80);
        var ring = Image(new GameObject(name), Regular.Track);
        Place(ring.gameObject, parent, 200, y, 60, 60);
        var toggle = ring.gameObject.AddComponent<Toggle>();
        // The ring is tinted on interaction, while the checkmark, as the toggle's graphic, shows
        // only while the toggle is on.
        toggle.targetGraphic = ring;
        var mark = Image(new GameObject("Checkmark"), Regular.Accent);
        mark.transform.SetParent(ring.transform, false);
        toggle.graphic = mark;
        return toggle;
    }

    /// <summary>Centred on the parent, offset by x and y, at the given size.</summary>
    private static void Place(GameObject gameObject, GameObject parent, float x, float y, float width, float height)
    {
        // The cast needs a RectTransform, and every caller has already added a text, image or
        // slider component, which brings one.
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(parent.transform, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
    }

    private static T Stretched<T>(T graphic) where T : Component
    {
        // Returns the same component, so a call can wrap an expression, as in
        // Stretched(Text(...)).
        TvShapes.Stretch((RectTransform)graphic.transform);
        return graphic;
    }
}
