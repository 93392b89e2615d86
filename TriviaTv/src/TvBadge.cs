using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// A player's seat badge: a letter in the seat's colour, shown beside their name
/// on the TV.
public class TvBadge
{
    /// The letter's share of the badge's size.
    const float LetterShare = 0.62f;

    readonly Image image;
    readonly TMP_Text letter;

    public RectTransform Rect => image.rectTransform;

    public TvBadge(Transform parent, TMP_Text style)
    {
        image = TvShapes.NewImage("Badge", parent, TvColours.Track, 24);
        letter = TvShapes.NewText("Letter", image.transform, style, 24,
            TvColours.Black, TextAlignmentOptions.Center);
        TvShapes.Stretch(letter.rectTransform, 0);
    }

    /// Fills in the badge; unlit, it goes grey like the name beside it.
    public void Show(string name, int seat, float size, bool lit = true)
    {
        Resize(size);
        image.color = lit ? TvColours.Seat(seat) : TvColours.Track;
        letter.text = PlayerBadge.Letter(name);
        letter.color = lit ? TvColours.Black : TvColours.MutedFill;
        // Clears any scale TvBadgeList.Scale left from an earlier show.
        Rect.localScale = Vector3.one;
        Rect.gameObject.SetActive(true);
    }

    public void Hide() => Rect.gameObject.SetActive(false);

    /// Sizes the circle and the letter inside it, without changing which player
    /// shows.
    public void Resize(float size)
    {
        Rect.sizeDelta = Vector2.one * size;
        // A radius of half the size makes a circle: size 40, radius 20.
        TvShapes.Round(image, size / 2);
        // Size 40 gives a 24.8 letter.
        letter.fontSize = size * LetterShare;
    }
}
