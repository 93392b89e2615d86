using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The lobby's list of topics to pick from, showing five at a time and keeping the highlighted one on the
/// middle row while the viewer goes through them.
/// </summary>
public class TopicListDisplay : MonoBehaviour
{
    private const int VisibleRows = 5;

    [SerializeField] private GameController gameController;
    [SerializeField] private TMP_Text listText;

    private void OnEnable()
    {
        gameController.LobbyChanged += Show;
        // Drawn once here, so the list is right without waiting for the next LobbyChanged.
        Show();
    }

    private void OnDisable()
    {
        gameController.LobbyChanged -= Show;
    }

    private void Show()
    {
        var topics = gameController.Topics;

        // No topics list means there's nothing to pick.
        if (topics == null || gameController.Topic == null)
        {
            listText.text = "";
            return;
        }

        var all = topics.ToList();
        int chosen = all.FindIndex(t => t.Id == gameController.Topic);
        // This puts the chosen topic on the middle row. With 20 topics and chosen 7, start is 5
        // and rows 5 to 9 show. Near either end the clamp stops the list short, and with fewer
        // than 5 topics start is 0.
        int start = Mathf.Clamp(chosen - (VisibleRows - 1) / 2, 0, Mathf.Max(0, all.Count - VisibleRows));

        // noparse keeps tags inside a topic's name from being read as rich text.
        listText.text = string.Join("\n", all
            .Skip(start).Take(VisibleRows)
            .Select(t => t.Id == gameController.Topic ? "<color=" + TvColours.Accent + ">● <noparse>" + t.Name + "</noparse></color>" : "<color=" + TvColours.Unpicked + ">○ <noparse>" + t.Name + "</noparse></color>"));
    }
}
