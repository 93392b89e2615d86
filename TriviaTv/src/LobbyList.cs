using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The hosting screen's Players field: a heading with the player count and the VIP, and the
/// room's players drawn in two columns. New names pop in, every name bobs, and each name is
/// a button that kicks its player from the room.
/// </summary>
public class LobbyList : MonoBehaviour
{
    // The top and bottom lines the list lives between.
    [SerializeField] private float listTop = 425f;
    /// <summary>
    /// This must lie below listTop. Y grows downward, so the column sits at -listTop.
    /// </summary>
    [SerializeField] private float listBottom = 815f;

    [SerializeField] private HubClient hubClient;
    [SerializeField] private GameController gameController;
    [SerializeField] private TMP_Text listText;
    [SerializeField] private TMP_Text leftColumn;
    [SerializeField] private TMP_Text rightColumn;

    // Back to Menu, which takes the selection when the selected name is gone.
    [SerializeField] private Button backToMenuButton;

    private readonly List<LobbyRow> rows = new();
    private readonly HashSet<string> shownIds = new();

    /// <summary>
    /// Cleared so every name pops in again each time the list is shown.
    /// </summary>
    private void OnEnable()
    {
        shownIds.Clear();
        gameController.LobbyChanged += Show;
        Show();
    }

    private void OnDisable() => gameController.LobbyChanged -= Show;

    private void Show()
    {
        var members = gameController.LobbyMembers;
        listText.alignment = TextAlignmentOptions.BottomLeft;
        listText.text = LobbyCount.Heading(members.Count, hubClient.MaxPlayers) + VipLine(members);

        // Rows are rebuilt on every change, so the selection is kept by player id, not by object.
        var selected = EventSystem.current?.currentSelectedGameObject;
        var selectedId = rows.Find(r => r.gameObject == selected)?.PlayerId;
        foreach (var row in rows) Destroy(row.gameObject);
        rows.Clear();
        leftColumn.text = rightColumn.text = "";

        // With 425 and 815 a row is (815 − 425) / 8 = 48.75 high, giving eight rows per column.
        var spread = (listBottom - listTop) / ColumnSplit.RowsPerColumn;
        Place(leftColumn, spread);
        Place(rightColumn, spread);

        var shown = RoomMode.LobbyShown(members);
        var left = ColumnSplit.LeftCount(shown.Count);
        for (var i = 0; i < shown.Count; i++)
        {
            var column = i < left ? leftColumn : rightColumn;
            // The right column counts from 0. With 5 on the left, i = 6 is the right column's
            // second row.
            var row = LobbyRow.Create(column, i - (i < left ? 0 : left), spread, shown[i],
                Line(shown[i]), gameController.KickFromTv);
            Animate(row, i);
            rows.Add(row);
        }

        if (selectedId != null)
        {
            var row = rows.Find(r => r.PlayerId == selectedId);
            // When the selected player has left, Back to Menu takes the selection so focus isn't
            // lost.
            EventSystem.current?.SetSelectedGameObject(row != null ? row.gameObject : backToMenuButton.gameObject);
        }
    }

    /// <summary>Fits a column between the list's top and bottom lines, with a mask padded
    /// by half a row.</summary>
    private void Place(TMP_Text column, float rowHeight)
    {
        var rect = column.rectTransform;
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -listTop);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, listBottom - listTop);
        if (!column.TryGetComponent(out RectMask2D mask)) mask = column.gameObject.AddComponent<RectMask2D>();
        // Padding is (left, bottom, right, top). Negative values grow the mask by half a row on
        // the left, bottom and top, so popping and bobbing rows aren't cut off.
        mask.padding = new Vector4(-rowHeight / 2, -rowHeight / 2, 0, -rowHeight / 2);
    }

    /// <summary>A new name pops in, and every name bobs a little.</summary>
    private void Animate(LobbyRow row, int index)
    {
        if (shownIds.Add(row.PlayerId))
            TvPop.Play(row, 0f, 0.2f, 0.35f);
        var bob = row.gameObject.AddComponent<TvBob>();
        // Each row lags the one above by 0.12, so the column bobs as a wave.
        bob.Phase = -index * 0.12f;
    }

    /// <summary>Below the heading, naming the VIP player in the accent. Nothing when
    /// there's no VIP in the lobby.</summary>
    private string VipLine(IReadOnlyList<Lobby.Member> members)
    {
        var vip = members.FirstOrDefault(m => m.Id == gameController.LobbyVip);
        // FirstOrDefault gives a default member when none matches, and its Id is null. noparse
        // stops a name's tags from being drawn as markup.
        return vip.Id == null ? "" : $"\n<size=60%><color={TvColours.Accent}><noparse>{vip.Name}</noparse></color> is VIP</size>";
    }

    /// <summary>A name, in the accent when its player is the VIP; dimmed when their
    /// connection is dropped.</summary>
    private string Line(Lobby.Member p) =>
        !p.Connected ? $"<color={TvColours.Disconnected}><noparse>{p.Name}</noparse></color>" :
        p.Id == gameController.LobbyVip ? $"<color={TvColours.Accent}><noparse>{p.Name}</noparse></color>" :
        $"<noparse>{p.Name}</noparse>";
}
