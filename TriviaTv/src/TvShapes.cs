using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Shapes for the TV's panels: backings, score cards, wells and buttons,
// rounded from one shared sprite and dropped from one light source.
// Used by host and viewer alike so the two look the same, and by the
// TV theme, so a rule changes every scene at once.
public static class TvShapes
{
    const int Size = 128;       // the sprite; one round corner takes up a quarter of it
    const int Radius = 48;
    static Sprite rounded;

    // The sprite's border is its corner radius, so scaling pixels per unit by
    // Radius / cornerRadius draws the corner at the requested radius.
    public static void Round(Image image, float cornerRadius)
    {
        if (rounded == null) rounded = MakeRounded();
        image.sprite = rounded;
        image.type = Image.Type.Sliced;
        // For example, Round(image, 16) gives a multiplier of 3, so the 48-pixel border draws 16
        // units wide.
        image.pixelsPerUnitMultiplier = Radius / cornerRadius;
    }

    // A shadow a fixed distance straight down is one light source for the
    // whole screen, and height means something.
    public static void Raise(Image image, Color edge, float height)
    {
        // Each call adds another Shadow, so raising the same image twice stacks two shadows.
        var shadow = image.gameObject.AddComponent<Shadow>();
        shadow.effectColor = edge;
        shadow.effectDistance = new Vector2(0, -height);
    }

    public static Image NewImage(string name, Transform parent, Color colour, float cornerRadius)
    {
        var image = new GameObject(name, typeof(Image)).GetComponent<Image>();
        image.transform.SetParent(parent, false);
        image.color = colour;
        image.raycastTarget = false;
        Round(image, cornerRadius);
        return image;
    }

    public static TMP_Text NewText(string name, Transform parent, TMP_Text style,
        float size, Color colour, TextAlignmentOptions alignment)
    {
        var text = new GameObject(name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        text.transform.SetParent(parent, false);
        text.font = style.font;
        text.fontSize = size;
        text.color = colour;
        text.alignment = alignment;
        text.richText = false;   // labels are captions, not markup; names with < > must print verbatim
        text.raycastTarget = false;
        return text;
    }

    public static void Stretch(RectTransform rect, float inset = 0)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.one * inset;
        // The inset is the same on all four sides.
        rect.offsetMax = -Vector2.one * inset;
    }

    // The theme's shapes, wherever the Canvas left them: buttons, the slider's
    // well, fill and handle, and each toggle's ring and mark.
    public static void Dress(Transform root)
    {
        // Inactive children are included so that panels hidden at this moment are dressed too.
        foreach (var button in root.GetComponentsInChildren<Button>(true))
        {
            // Every button's target graphic must be an Image for this cast.
            var image = (Image)button.targetGraphic;
            Round(image, 28);
            Raise(image, TvColours.AccentEdge, 12);
        }

        foreach (var slider in root.GetComponentsInChildren<Slider>(true))
            foreach (var image in slider.GetComponentsInChildren<Image>(true))
                Round(image, 16);   // the well, the fill and the handle are the same height

        foreach (var toggle in root.GetComponentsInChildren<Toggle>(true))
        {
            Round((Image)toggle.targetGraphic, 24);
            Round((Image)toggle.graphic, 14);   // the mark fits inside the ring
        }
    }

    static Sprite MakeRounded()
    {
        var pixels = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
        var colours = new Color32[Size * Size];
        for (int y = 0; y < Size; y++)
            for (int x = 0; x < Size; x++)
                colours[y * Size + x] = new Color32(255, 255, 255, CornerAlpha(x, y));
        pixels.SetPixels32(colours);
        pixels.Apply();
        return Sprite.Create(pixels, new Rect(0, 0, Size, Size),
            new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, Vector4.one * Radius);
    }

    // Coverage falls from 1 to 0 across one pixel either side of the corner's
    // edge, so the rails and the quarter-arc meet there without a seam.
    static byte CornerAlpha(int x, int y)
    {
        // This is the distance into the corner square, and it is zero across the straight middle
        // band. For example, x = 0 gives 47.5.
        float dx = Mathf.Max(Radius - (x + 0.5f), x + 0.5f - (Size - Radius), 0);
        float dy = Mathf.Max(Radius - (y + 0.5f), y + 0.5f - (Size - Radius), 0);
        float sdf = Mathf.Sqrt(dx * dx + dy * dy) - Radius;
        // An sdf of -0.5 or less is fully opaque and +0.5 or more is clear, so a pixel centred on
        // the edge gets about 127.
        return (byte)(255 * Mathf.Clamp01(0.5f - sdf));
    }
}
