using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen that says an edition has been paused: a thank-you, what edition
/// this was, where to find another one, and a Quit button. It draws its own
/// panel so it can go over whatever screen is showing, and takes its words'
/// style and its Quit button from the caller.
/// </summary>
public static class EditionPausedPopup
{
    /// <summary>
    /// Covers the whole screen with a dimming panel and the message on it,
    /// then hands keyboard selection to Quit.
    /// </summary>
    public static void Show(Transform menu, TMP_Text style, Button quitButton, string editionName, string downloadsAddress)
    {
        Image curtain = TvShapes.NewImage("EditionPausedPopup", menu, new Color(0f, 0f, 0f, 0.85f), 1);
        curtain.sprite = null;
        // The curtain catches clicks, so nothing on the screen underneath can be pressed.
        curtain.raycastTarget = true;
        TvShapes.Stretch(curtain.rectTransform, 0);

        Image panel = TvShapes.NewImage("Panel", curtain.transform, TvColours.Panel, 28);
        TvShapes.Raise(panel, TvColours.AccentEdge, 12);
        panel.rectTransform.sizeDelta = new Vector2(1300, 640);

        TMP_Text title = TvShapes.NewText("Title", panel.transform, style, 60, TvColours.AccentFill, TextAlignmentOptions.Center);
        title.text = "Thanks for playing the " + editionName + " of Quiz Kaboom!";
        Place(title.rectTransform, top: 50, height: 160);

        TMP_Text message = TvShapes.NewText("Message", panel.transform, style, 44, Color.white, TextAlignmentOptions.Center);
        message.text = "This edition is taking a break. See the editions you can play now at " + downloadsAddress;
        Place(message.rectTransform, top: 220, height: 150);

        // A copy, so the caller's own button keeps its listeners. Quit closes a built game but
        // does nothing in the editor.
        Button close = Object.Instantiate(quitButton, panel.transform);
        close.onClick.AddListener(Application.Quit);
        RectTransform closeRect = close.transform as RectTransform;
        // Bottom-centre anchor and pivot put the button's lower edge 50 above the panel's.
        closeRect.anchorMin = closeRect.anchorMax = new Vector2(0.5f, 0);
        closeRect.pivot = new Vector2(0.5f, 0);
        closeRect.anchoredPosition = new Vector2(0, 50);
        close.Select();                             // so the keyboard lands on Quit
    }

    /// <summary>
    /// Across the panel from a distance below its top, inset from both sides.
    /// </summary>
    static void Place(RectTransform rect, float top, float height)
    {
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.anchoredPosition = new Vector2(0, -top);
        // Both anchors span the panel, so -120 makes the text 60 in from each side: 1180 wide on
        // the 1300 panel.
        rect.sizeDelta = new Vector2(-120, height);
    }
}
