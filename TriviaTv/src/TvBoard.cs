using System.Collections.Generic;
using System.Linq;
using TMPro;
using Trivia.Contracts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The board shown on the TV: the answers players can give, and who has answered. The tiles
/// are laid out two to a row and only as many rows as the choices need; the strip under them
/// counts who has answered and shows a badge per player.
/// </summary>
public class TvBoard
{
    /// <summary>
    /// Place only knows column 0 (left half) and column 1 (right half), so a different count needs
    /// Place changed as well.
    /// </summary>
    const int Columns = 2;
    /// <summary>
    /// Tiles are built once, up front; ShowTiles indexes them directly, and NewTile picks colours
    /// by index, so this cannot exceed TvColours.Answers.Length.
    /// </summary>
    const int MaxChoices = 6;
    const float Margin = 60f;        // inset from the panel's sides.
    const float TileHeight = 110f;
    const float TileGapX = 36f;
    const float TileGapY = 32f;
    const float BadgeSize = 76f;
    const float StripHeight = 56f;
    const float StripBottom = 26f;
    const float StripTextWidth = 330f;
    const float StripGap = 10f;
    /// <summary>
    /// Badges are built once; players past this count get no badge, though they still count towards
    /// the total.
    /// </summary>
    const int MaxPlayers = 16;
    /// <summary>
    /// How far up from the panel's bottom the answers end, so the strip that sits at that
    /// bottom doesn't cover them.
    /// </summary>
    public const float BottomSpace = 108f;
    const float PanelGap = 46f;
    readonly RectTransform frame;
    readonly RectTransform strip;
    readonly TMP_Text answeredText;
    /// <summary>When the tiles begin to pop in.</summary>
    const float TilesFrom = 0.3f;

    /// <summary>How far each tile is out from the one before it.</summary>
    const float TileStagger = 0.1f;

    readonly List<Tile> tiles = new();

    /// <summary>
    /// Builds the frame, the answer tiles and the answered strip, all hidden until shown.
    /// </summary>
    public TvBoard(RectTransform parent, TMP_Text textStyle)
    {
        var backing = TvShapes.NewImage("Frame", parent, TvColours.AccentFill, 40f);
        TvShapes.Raise(backing, TvColours.DeepAccent, 14f);
        frame = backing.rectTransform;
        // Moves the frame behind everything already under the parent, so the tiles and strip draw
        // over it.
        frame.SetAsFirstSibling();
        var inner = TvShapes.NewImage("Inner", frame, TvColours.Panel, 32f);
        // The 10 px inset leaves a ring of the accent backing showing round the inner panel.
        TvShapes.Stretch(inner.rectTransform, 10f);
        KeepSolidDuringFades(inner.rectTransform);
        for (int i = 0; i < MaxChoices; i++)
            tiles.Add(NewTile(parent, i, textStyle));

        strip = new GameObject("Answered", typeof(RectTransform)).GetComponent<RectTransform>();
        strip.SetParent(parent, false);
        // The strip is stretched along the parent's bottom edge, from 26 to 82 px up, with a 60 px
        // inset on each side.
        strip.anchorMin = Vector2.zero; strip.anchorMax = new Vector2(1f, 0f);
        strip.offsetMin = new Vector2(Margin, StripBottom);
        strip.offsetMax = new Vector2(-Margin, StripBottom + StripHeight);
        answeredText = TvShapes.NewText("Count", strip, textStyle, 42f, TvColours.MutedFill, TextAlignmentOptions.Left);
        answeredText.richText = true;
        TvShapes.Stretch(answeredText.rectTransform);
        for (int i = 0; i < MaxPlayers; i++) answeredBadges.Add(new TvBadge(strip, textStyle));
        // Everything starts off; ShowFrame, ShowTiles and ShowAnswered turn their own parts on.
        Hide();
    }

    // The inner panel stays at full opacity while the overlay around it fades.
    static void KeepSolidDuringFades(RectTransform part)
    {
        part.gameObject.AddComponent<CanvasGroup>().ignoreParentGroups = true;
    }

    public void Hide()
    {
        frame.gameObject.SetActive(false);
        strip.gameObject.SetActive(false);
        foreach (var tile in tiles) tile.Rect.gameObject.SetActive(false);
    }

    /// <summary>
    /// One badge per player, in the order given; in community rooms the badges are hidden and
    /// only the count is shown.
    /// </summary>
    readonly List<TvBadge> answeredBadges = new();

    // What the count is about, defaulted to "answered".
    public void ShowAnswered(IReadOnlyList<(string Name, int Seat, bool Here)> players, string did = "answered")
    {
        int done = players.Count(p => p.Here);
        // Community mode is decided from the player count alone.
        bool community = RoomMode.IsCommunity(players.Count);
        for (int i = 0; i < answeredBadges.Count; i++)
        {
            // Badges are reused on every call; any without a player this time are hidden.
            if (community || i >= players.Count) { answeredBadges[i].Hide(); continue; }
            answeredBadges[i].Show(players[i].Name, players[i].Seat, StripHeight, players[i].Here);
            var r = answeredBadges[i].Rect;
            r.anchorMax = r.anchorMin = new Vector2(0, 0.5f);
            // Badges step 66 px from x = 358 on the strip's left edge, so the sixteenth sits at
            // 358 + 15 × 66 = 1348.
            r.anchoredPosition = new Vector2(StripTextWidth + StripHeight / 2 + i * (StripHeight + StripGap), 0);
        }
        var steady = TvNumbers.Steady(done, players.Count);
        answeredText.text = community
            ? $"{steady}/{players.Count} players have {did}"
            : $"{steady} of {players.Count} {did}";
        strip.gameObject.SetActive(true);
    }

    /// <summary>
    /// Both values are measured down from the panel's top, so the height is end − top: top 100 and
    /// end 500 give 400 px.
    /// </summary>
    public void ShowFrameFromTop(float top, float end)
    {
        frame.anchorMin = new Vector2(0f, 1f);
        frame.anchorMax = Vector2.one;
        frame.offsetMin = new Vector2(Margin, -end);
        frame.offsetMax = new Vector2(-Margin, -top);
        frame.gameObject.SetActive(true);
    }

    // offsetMin.y = bottom, offsetMax.y = -top, so the height is whatever is left over between them.
    public void ShowFrame(float top, float bottom)
    {
        frame.anchorMin = Vector2.zero; frame.anchorMax = Vector2.one;
        frame.offsetMin = new Vector2(Margin, bottom);
        frame.offsetMax = new Vector2(-Margin, -top);
        frame.gameObject.SetActive(true);
    }

    // How far the tiles need the panel to extend up from its bottom. The panel is sized to
    // its content: one row of tiles or more, depending on how many choices there are.
    public float ShowTiles(IReadOnlyList<string> choices)
    {
        // Rounds up, so 5 choices need 3 rows. Tiles past the choice count are left as they were;
        // only Hide turns them all off.
        int rows = (choices.Count + Columns - 1) / Columns; // two a row
        // For 3 rows: 3 × 110 + 2 × 32 = 394.
        float stack = rows * TileHeight + (rows - 1) * TileGapY;
        for (int i = 0; i < choices.Count; i++)
        {
            tiles[i].Text.text = choices[i];
            Place(tiles[i].Rect, i / Columns, i % Columns, stack);
            tiles[i].Rect.gameObject.SetActive(true);
            // In reading order, each tile a little after the one before.
            TvPop.Play(tiles[i].Rect, TilesFrom + i * TileStagger);
        }
        // For 5 choices this is 108 + 394 + 46 = 548.
        return BottomSpace + stack + PanelGap;
    }

    /// <summary>
    /// For 3 rows, row 0 sits at lift 108 + 394 − 110 = 392 and row 2 at 392 − 2 × 142 = 108,
    /// exactly BottomSpace.
    /// </summary>
    static void Place(RectTransform tile, int row, int column, float stackHeight)
    {
        // Anchored to the panel's bottom, rows counted down from the top of the stack.
        float lift = BottomSpace + stackHeight - TileHeight - row * (TileHeight + TileGapY);
        // The 36 px gap is split in two, 18 px either side of the middle.
        tile.anchorMin = new Vector2(column == 0 ? 0f : 0.5f, 0f);
        tile.anchorMax = new Vector2(column == 0 ? 0.5f : 1f, 0f);
        tile.offsetMin = new Vector2(column == 0 ? Margin : TileGapX / 2, lift);
        tile.offsetMax = new Vector2(column == 0 ? -TileGapX / 2 : -Margin, lift + TileHeight);
    }

    class Tile { public RectTransform Rect; public TMP_Text Text; }


    static Tile NewTile(RectTransform parent, int index, TMP_Text textStyle)
    {
        // Index picks both the fill and the edge colour, so it must stay below
        // TvColours.Answers.Length.
        var image = TvShapes.NewImage($"Tile {QuestionReplies.Letter(index)}", parent,
            TvColours.Answers[index], 26f);
        TvShapes.Raise(image, TvColours.AnswerEdges[index], 12f);

        var badge = TvShapes.NewImage("Badge", image.rectTransform, TvColours.Black, 38);
        badge.rectTransform.anchorMin = badge.rectTransform.anchorMax = new Vector2(0, 0.5f);
        badge.rectTransform.sizeDelta = Vector2.one * BadgeSize;
        // The badge is centred 58 px in and 76 px wide, so it ends at 96; the label starts at 120,
        // leaving a 24 px gap.
        badge.rectTransform.anchoredPosition = new Vector2(58, 0);
        var letter = TvShapes.NewText("Letter", badge.rectTransform, textStyle, 48, Color.white, TextAlignmentOptions.Center);
        letter.text = QuestionReplies.Letter(index);
        TvShapes.Stretch(letter.rectTransform);

        var label = TvShapes.NewText("Answer", image.rectTransform, textStyle, 56, TvColours.Black, TextAlignmentOptions.Left);
        TvShapes.Stretch(label.rectTransform);
        label.rectTransform.offsetMin = new Vector2(120, 0);
        label.rectTransform.offsetMax = new Vector2(-20, 0);

        return new Tile { Rect = image.rectTransform, Text = label };
    }
}
