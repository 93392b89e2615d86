using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's caption: a reading of the line it is speaking, shown until the line is done.
///
/// The phones already carry the question and its answers, so captioning everything would say every word
/// twice. This shows only what the phones don't have: the host's extra lines ("How many songs did X play
/// today?") and, on a Final question, the other two competitors' answers.
/// </summary>
public class Subtitles : MonoBehaviour
{
    private const float LingerSeconds = 0.5f;     // left up briefly, so a reader isn't caught out by the cut
    private const float CornerScale = 0.8f;       // a touch smaller when Tempo is competing for the space

    // The panel's own offset in the corner instead of a percentage of the screen, which on a 4K screen is
    // most of the width and runs the panel off the edge.
    private static readonly Vector2 CornerInset = new Vector2(-60, -24);

    [SerializeField] private GameObject box;
    [SerializeField] private TMP_Text text;

    private float hideAt;
    private RectTransform place;

    private void Awake()
    {
        TvShapes.Round(box.GetComponent<Image>(), 24);
        place = (RectTransform)box.transform;
        // Saved in Awake, before InCorner can move the box, so InCorner(false) returns to the
        // layout set in the scene.
        bottom = (place.anchorMin, place.anchorMax, place.pivot, place.anchoredPosition);
        Hide();
    }

    private (Vector2 min, Vector2 max, Vector2 pivot, Vector2 pos) bottom;

    public void Show(string line, float seconds)
    {
        text.text = line;
        box.SetActive(true);
        // Unscaled time keeps a changed timeScale from holding or cutting the caption. For
        // example, Show(line, 3) at time 10 hides at 13.5. A new Show while visible just moves
        // hideAt.
        hideAt = Time.unscaledTime + seconds + LingerSeconds;
    }

    /// <summary>
    /// Moves the caption to the top-right corner while Tempo holds the middle of the screen.
    /// </summary>
    public void InCorner(bool corner)
    {
        if (corner)
        {
            // Anchors and pivot at (1,1) pin the box to the top-right corner. CornerInset then
            // moves it 60 left and 24 down from there.
            place.anchorMin = place.anchorMax = place.pivot = Vector2.one;
            place.anchoredPosition = CornerInset;
            place.localScale = Vector3.one * CornerScale;
        }
        else
        {
            (place.anchorMin, place.anchorMax, place.pivot, place.anchoredPosition) = bottom;
            place.localScale = Vector3.one;
        }
    }

    public void Hide()
    {
        box.SetActive(false);
    }

    private void Update()
    {
        if (box.activeSelf && Time.unscaledTime >= hideAt)
        {
            Hide();
        }
    }
}
