using Microsoft.AspNetCore.SignalR;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Main menu: create a lobby, resume a saved game, or quit.</summary>
public class MainMenu : MonoBehaviour
{
    [SerializeField] private HubClient hubClient;
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private Button createLobbyButton;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private TMP_Text menuNotice;
    [SerializeField] private Button backToMenuButton;
    [SerializeField] private Button gameOverMenuButton;

    /// <summary>
    /// Shown whenever the hub reports this build as outdated, and re-shown by ShowMenu each time
    /// the menu returns.
    /// </summary>
    private const string OutdatedNotice = "This version of Quiz Kaboom is out of date — please update the game.";

    private void Awake()
    {
        ShowEditionSubtitle();
        AnimateTitle();
        ShowLegalLinks();
    }

    /// <summary>
    /// The edition's name under the title on edition builds. The title shrinks and shifts up
    /// to leave room.
    /// </summary>
    private void ShowEditionSubtitle()
    {
        EditionSettings edition = SettingsFiles.Edition;
        // Regular builds keep the title exactly as laid out in the scene.
        if (edition.IsRegular) return;

        // The panel must have a child named TitleText, or this line throws.
        TMP_Text title = menuPanel.transform.Find("TitleText").GetComponent<TMP_Text>();
        title.fontSize = 150;
        title.rectTransform.anchoredPosition = new Vector2(0, -60);

        TMP_Text subtitle = TvShapes.NewText("EditionSubtitle", menuPanel.transform, title, 60,
            TvColours.Parse(edition.Theme.Text), TextAlignmentOptions.Top);
        subtitle.text = edition.Name;
        RectTransform rect = subtitle.rectTransform;
        // Anchored and pivoted at the top centre, so -262 puts the subtitle's top edge 262 units
        // below the panel's top, under the title moved to -60.
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.anchoredPosition = new Vector2(0, -262);
        rect.sizeDelta = new Vector2(1200, 75);
    }

    /// <summary>
    /// The two policies, each readable before anyone signs in — by the address
    /// the network hosts the game at, like the lobby's join address.
    /// </summary>
    private void ShowLegalLinks()
    {
        ServerSettings server = SettingsFiles.Server;
        TMP_Text legal = TvShapes.NewText("LegalText", menuPanel.transform, menuNotice, 28, TvColours.MutedFill,
            TextAlignmentOptions.Bottom);
        legal.text = $"Privacy: {server.PageAddress("privacy", RoomDisplay.NetworkAddress)}   ·   Terms: "
            + $"{server.PageAddress("terms", RoomDisplay.NetworkAddress)}";
        RectTransform rect = legal.rectTransform;
        // Stretched along the bottom edge: anchors span the full width, sizeDelta.x 0 adds nothing
        // to it, and the text is 40 high, 24 above the bottom.
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 0);
        rect.pivot = new Vector2(0.5f, 0);
        rect.anchoredPosition = new Vector2(0, 24);
        rect.sizeDelta = new Vector2(0, 40);
    }

    private void AnimateTitle()
    {
        Component title = menuPanel.transform.Find("TitleText");
        TvBob bob = title.gameObject.AddComponent<TvBob>();
        bob.Height = 6;
        bob.Period = 3;
        bob.SwayDegrees = 1.5f;
        bob.Breathe = 0.04f;
        title.gameObject.AddComponent<TvSparkles>();
    }

    private void OnEnable()
    {
        // Every handler added here is removed in OnDisable, so re-enabling never stacks
        // duplicates.
        hubClient.RoomCreated += ShowLobby;
        hubClient.RoomResumed += HideMenu;
        hubClient.RoomClosed += OnRoomClosed;
        hubClient.OutdatedTurnedAway += ShowOutdated;
        hubClient.EditionPausedFound += ShowEditionPaused;

        createLobbyButton.onClick.AddListener(CreateLobby);
        resumeButton.onClick.AddListener(Resume);
        // RemoveListener finds this again because delegates to the same static method compare
        // equal.
        quitButton.onClick.AddListener(Application.Quit);
        backToMenuButton.onClick.AddListener(BackToMenu);
        gameOverMenuButton.onClick.AddListener(BackToMenu);
        // Runs last, so an outdated or paused state already held by the hub is applied over the
        // freshly shown menu.
        ShowMenu();
    }

    private void OnDisable()
    {
        hubClient.RoomCreated -= ShowLobby;
        hubClient.RoomResumed -= HideMenu;
        hubClient.RoomClosed -= OnRoomClosed;
        hubClient.OutdatedTurnedAway -= ShowOutdated;
        hubClient.EditionPausedFound -= ShowEditionPaused;

        createLobbyButton.onClick.RemoveListener(CreateLobby);
        resumeButton.onClick.RemoveListener(Resume);
        quitButton.onClick.RemoveListener(Application.Quit);
        backToMenuButton.onClick.RemoveListener(BackToMenu);
        gameOverMenuButton.onClick.RemoveListener(BackToMenu);
    }

    /// <summary>
    /// A fresh game replaces an abandoned one: the saved game goes before the room is asked for.
    /// </summary>
    private async void CreateLobby()
    {
        // Disabled while the request is pending, so repeated clicks cannot ask for several rooms.
        createLobbyButton.interactable = false;
        menuNotice.text = "";
        // Deleted before the request, so even a refused creation leaves nothing to resume.
        SavedGame.Delete();
        resumeButton.gameObject.SetActive(false);
        try
        {
            await hubClient.CreateRoomAsync();
        }
        catch (HubException e)
        {
            menuNotice.text = ServerMessage(e.Message);
            Debug.LogWarning($"[Menu] Create Lobby refused: {e.Message}");
        }
        finally
        {
            // An outdated or paused notice raised during the request has already disabled the
            // button; this keeps it disabled.
            createLobbyButton.interactable = !hubClient.Outdated && !hubClient.EditionPaused;
        }
    }

    private async void Resume()
    {
        // Freshness is checked at click time, since the save may have expired while the menu was
        // open.
        GameSnapshot snapshot = SavedGame.LoadFresh();
        resumeButton.interactable = false;
        menuNotice.text = "";
        try
        {
            // Thrown into its own catch, so a stale save is deleted and hidden just like one the
            // server refuses.
            if (snapshot == null) throw new HubException("The saved game is too old to resume.");
            await hubClient.ResumeRoomAsync(snapshot.RoomCode, snapshot.HostToken);
        }
        catch (HubException e)
        {
            Debug.LogWarning($"[Menu] Resume refused: {e.Message}");
            menuNotice.text = "That game has ended — its room is closed.";
            SavedGame.Delete();
            resumeButton.gameObject.SetActive(false);
        }
        finally
        {
            resumeButton.interactable = !hubClient.Outdated && !hubClient.EditionPaused;
        }
    }

    /// <summary>
    /// The words to show as the player's own — the server's refusal minus the technical prefix a
    /// C# exception's message arrives carrying.
    /// </summary>
    private static string ServerMessage(string error)
    {
        // Example: "…on the server. HubException: No rooms left" becomes "No rooms left". Without
        // the marker, the whole message is kept.
        int cut = error.IndexOf("HubException: ", System.StringComparison.Ordinal);
        return cut < 0 ? error : error[(cut + "HubException: ".Length)..];
    }

    /// <summary>The lobby covers this panel, so the button that shows is the lobby's own.</summary>
    private async void BackToMenu()
    {
        backToMenuButton.interactable = false;
        try
        {
            // The panels change in OnRoomClosed when the hub raises RoomClosed, not here.
            await hubClient.CloseRoomAsync();
        }
        finally
        {
            backToMenuButton.interactable = true;
        }
    }

    /// <summary>
    /// The room code is unused; the parameter only matches the event's signature.
    /// </summary>
    private void ShowLobby(string roomCode) => Show(lobby: true);

    private void HideMenu(string roomCode)
    {
        menuPanel.SetActive(false);
    }

    /// <summary>
    /// Closing the running game — ours, or another host's after we resumed:
    /// its save goes and the main menu returns.
    /// </summary>
    private void OnRoomClosed()
    {
        // Deleted first, so ShowMenu's LoadFresh finds nothing and hides Resume.
        SavedGame.Delete();
        ShowMenu();
    }

    /// <summary>Resume is offered only for a fresh saved game; the button names its room.</summary>
    private void ShowMenu()
    {
        GameSnapshot snapshot = SavedGame.LoadFresh();
        // Must be set before Show, which picks Resume for selection only while it is active.
        resumeButton.gameObject.SetActive(snapshot != null);
        if (snapshot != null)
            resumeButton.GetComponentInChildren<TMP_Text>().text = $"Resume game in room {snapshot.RoomCode}";
        Show(lobby: false);
        // These flags persist on the hub, so every return to the menu shows their notices again.
        if (hubClient.Outdated) ShowOutdated();
        if (hubClient.EditionPaused) ShowEditionPaused();
    }

    private void ShowOutdated()
    {
        menuNotice.text = OutdatedNotice;
        createLobbyButton.interactable = false;
        resumeButton.interactable = false;
    }

    /// <summary>The server stopped minting this game's few rooms — a permanent state.</summary>
    private void ShowEditionPaused()
    {
        createLobbyButton.interactable = false;
        resumeButton.interactable = false;
        // Both the event and ShowMenu come here. A child named EditionPausedPopup stops a second
        // popup.
        if (menuPanel.transform.Find("EditionPausedPopup") != null) return;
        EditionPausedPopup.Show(menuPanel.transform, menuNotice, quitButton,
            SettingsFiles.Edition.Name, SettingsFiles.Server.PageAddress("downloads", RoomDisplay.NetworkAddress));
    }

    private void Show(bool lobby)
    {
        menuPanel.SetActive(!lobby);
        lobbyPanel.SetActive(lobby);
        // Keyboard or controller focus: the lobby's back button, otherwise Resume when offered,
        // else Create.
        Button shown = lobby ? backToMenuButton
            : resumeButton.gameObject.activeSelf ? resumeButton : createLobbyButton;
        // Skipped when there is no EventSystem.
        EventSystem.current?.SetSelectedGameObject(shown.gameObject);
    }
}
