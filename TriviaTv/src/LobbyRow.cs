using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One player's name on the hosting screen's Players list: a button across its own slice
/// of the column, with the player's badge, the name, and the kick mark after it — hidden
/// until the row is selected.
/// </summary>
public class LobbyRow : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
    // The kick mark, in red.
    private const string KickMark = " " + TvColours.WrongMark;

    // The share of the row's height the badge takes.
    private const float BadgeShare = 0.85f;

    // The dropped line's height as a share of the row.
    private const float DroppedLineShare = 0.1f;

    /// <summary>The player this name is, for the lobby list to carry the selection over
    /// to the rebuilt row.</summary>
    public string PlayerId { get; private set; }

    private GameObject mark;

    /// <summary>Builds the row: its button, the kick mark, the name, a line through the
    /// name when the player is dropped, and the badge. Clicking the row raises the kick
    /// action with the player's id.</summary>
    public static LobbyRow Create(TMP_Text column, int index, float rowHeight, Lobby.Member member, string line, System.Action<string> kick)
    {
        var gameObject = new GameObject("Row " + member.Id, typeof(RectTransform), typeof(Image), typeof(Button));
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(column.transform, false);
        // With the pivot and anchors at the top-left, row i sits i rows down from the column's
        // top: at 48.75, row 2 is at -97.5.
        rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(0, -index * rowHeight);
        rect.sizeDelta = new Vector2(column.rectTransform.rect.width, rowHeight);
        // The clear Image is still the raycast target the Button and pointer events need.
        gameObject.GetComponent<Image>().color = Color.clear; // container, not a panel — the picture behind shows through
        var button = gameObject.GetComponent<Button>();
        button.transition = Selectable.Transition.None;       // the kick mark shows the selection

        // The kick mark goes first, the name after it, keeping the mark's width free at
        // the right; the mark then sits right after the name's ink.
        var markText = AddText(rect, column, "Kick", KickMark);
        // Measured before the name exists, so the name can be narrowed by it.
        var markWidth = markText.preferredWidth;
        var nameText = AddText(rect, column, "Name", line);
        nameText.overflowMode = TextOverflowModes.Ellipsis;                          // long names never reflow the rows
        nameText.rectTransform.offsetMin += new Vector2(rowHeight, 0);
        nameText.rectTransform.offsetMax -= new Vector2(markWidth, 0);               // so the kick mark keeps its own room

        // This is the room left for the name after the badge slot and the mark. With a 400 row,
        // 48.75 rows and a 30 mark it is 321.25. The mark follows a short name's ink and stops at
        // the ellipsis for a long one.
        var width = rect.sizeDelta.x - rowHeight - markWidth;
        // With both x anchors on the left edge, the offsets below are plain x positions.
        markText.rectTransform.anchorMax = new Vector2(0, 1);
        markText.rectTransform.offsetMin += new Vector2(rowHeight + Mathf.Min(nameText.preferredWidth, width), 0);
        markText.rectTransform.offsetMax = new Vector2(markText.rectTransform.offsetMin.x + markWidth, markText.rectTransform.offsetMax.y);
        markText.gameObject.SetActive(false);

        // A dropped player's name is struck through.
        if (!member.Connected) AddDroppedLine(nameText, rowHeight);

        // The player's badge, centred on the row's left edge area.
        var badge = new TvBadge(rect, column);
        badge.Show(member.Name, member.Seat, rowHeight * BadgeShare, member.Connected);
        badge.Rect.anchorMin = badge.Rect.anchorMax = new Vector2(0, .5f);
        badge.Rect.anchoredPosition = new Vector2(rowHeight * BadgeShare / 2, 0);

        var row = gameObject.AddComponent<LobbyRow>();
        row.mark = markText.gameObject;
        row.PlayerId = member.Id;
        // Kicking is left to the caller, with only the id.
        button.onClick.AddListener(() => kick(member.Id));
        return row;
    }

    /// <summary>A red line across the name's ink at its mean line, measured from the
    /// name's own mesh.</summary>
    private static void AddDroppedLine(TMP_Text name, float rowHeight)
    {
        // Without this, textBounds and characterInfo would not yet reflect the text just set.
        name.ForceMeshUpdate();
        var ink = name.textBounds;
        var face = name.font.faceInfo;
        // The font's mean line is in the font's point size, so it is scaled to the name's font
        // size.
        var mean = name.textInfo.characterInfo[0].baseLine + face.meanLine * name.fontSize / face.pointSize / 2;
        var gameObject = new GameObject("Dropped line", typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)gameObject.transform;
        rect.SetParent(name.rectTransform, false);
        rect.anchorMax = rect.anchorMin = new Vector2(.5f, .5f);
        // Anchored at the name's centre, so textBounds' local coordinates place the line over the
        // ink.
        rect.anchoredPosition = new Vector2(ink.center.x, mean);          // local to the name
        rect.sizeDelta = new Vector2(ink.size.x, rowHeight * DroppedLineShare);
        var line = gameObject.GetComponent<Image>();
        ColorUtility.TryParseHtmlString(TvColours.DroppedLine, out var red);
        line.color = red;
        // The row has to stay the only click target.
        line.raycastTarget = false;
    }

    /// <summary>A stretched text child of the row, in the column's font, size and colour.</summary>
    private static TMP_Text AddText(RectTransform row, TMP_Text column, string name, string text)
    {
        var box = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        box.SetParent(row, false);
        box.anchorMin = Vector2.zero;
        box.anchorMax = Vector2.one;
        // The box extends half a row above and below the row, making it twice the row's height and
        // still centred, so midline text sits at the row's middle.
        box.offsetMin = new Vector2(0, -row.sizeDelta.y / 2);
        box.offsetMax = new Vector2(0, row.sizeDelta.y / 2);
        var word = box.gameObject.AddComponent<TextMeshProUGUI>();
        word.font = column.font;
        word.fontSize = column.fontSize;
        word.color = column.color;
        word.alignment = TextAlignmentOptions.MidlineLeft;
        word.textWrappingMode = TextWrappingModes.NoWrap;
        word.raycastTarget = false;                          // the whole row is the button
        word.text = text;
        return word;
    }

    // The pointer arriving selects the row.
    public void OnPointerEnter(PointerEventData _) => EventSystem.current.SetSelectedGameObject(gameObject);

    // The kick mark shows while the row is selected.
    public void OnSelect(BaseEventData _) => mark.SetActive(true);
    public void OnDeselect(BaseEventData _) => mark.SetActive(false);
}
