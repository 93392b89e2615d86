using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One burst of confetti per win: every colour in the room, a big swell, then a slow drift down
/// with the wobble that makes paper look like paper. Art-directed rather than simulated — a
/// physics body per piece is more machinery than confetti deserves.
/// </summary>
public class TvConfetti
{
    /// <summary>
    /// All pieces are created once in the constructor and reused for every burst.
    /// </summary>
    const int Count = 120;
    const float Seconds = 4.5f;
    const float Gravity = 900f;    // px/s², once it's falling.

    readonly RectTransform area;
    readonly List<Piece> pieces = new();
    float? startedAt;

    public TvConfetti(RectTransform parent)
    {
        area = parent;
        // The answer colours, plus the accent and white.
        var palette = new List<Color>(TvColours.Answers) { TvColours.AccentFill, TvColours.AccentFill, Color.white };
        for (int i = 0; i < Count; i++)
        {
            var image = TvShapes.NewImage("Confetti", parent, palette[i % palette.Count], 2f);
            // Integer Range excludes the maximum, so pieces are 14–21 px wide and 24–35 tall.
            image.rectTransform.sizeDelta = new Vector2(Random.Range(14, 22), Random.Range(24, 36));
            image.gameObject.SetActive(false);
            pieces.Add(new Piece { Rect = image.rectTransform });
        }
    }

    /// <summary>
    /// Falling pieces start above and sweep down through the middle. Side cannons start at the
    /// sides and fire across so the two corners don't sit empty.
    /// </summary>
    public void Start()
    {
        // Half-size offsets land on the area's edges only while its pivot is centred.
        var size = area.rect.size;
        foreach (var piece in pieces)
        {
            // About 60% of pieces come from the side cannons.
            bool cannon = Random.value < 0.6f;
            bool fromLeft = Random.value < 0.5f;
            piece.Start = cannon
                ? new Vector2(fromLeft ? -size.x / 2 : size.x / 2, size.y * 0.3f)
                : new Vector2(Random.Range(-size.x / 2, size.x / 2), size.y / 2 + 40);
            // Initial velocity is what makes it a burst rather than a snow: up and out for the
            // cannons, then gravity takes over. Speeds are px/s at this canvas's resolution.
            piece.Velocity = cannon
                ? new Vector2((fromLeft ? 1 : -1) * Random.Range(300, 900), Random.Range(200, 700))
                : new Vector2(Random.Range(-80, 80), Random.Range(-200, 0));
            // Degrees per second, -540 to 539.
            piece.Spin = Random.Range(-540, 540);
            piece.Flutter = Random.Range(4f, 9f);       // how fast it wobbles side to side.
            piece.Delay = Random.Range(0f, 0.6f);       // staggered, so it builds rather than blinks.
            piece.Rect.SetAsLastSibling();              // over the panel rather than behind it.
            piece.Rect.gameObject.SetActive(false);
        }
        startedAt = Time.unscaledTime;
    }

    public void Stop()
    {
        startedAt = null;
        foreach (var piece in pieces) piece.Rect.gameObject.SetActive(false);
    }

    public void Tick()
    {
        if (startedAt is not float started) return;
        var elapsed = Time.unscaledTime - started;
        // After 4.5 s every piece is hidden wherever it has got to.
        if (elapsed > Seconds) { Stop(); return; }

        foreach (var piece in pieces)
        {
            var alive = elapsed - piece.Delay;
            // A piece stays hidden until its own delay has passed.
            piece.Rect.gameObject.SetActive(alive > 0);
            if (alive <= 0) continue;
            // Thrown out first, then gravity takes over: a constant initial velocity alone
            // would coast upwards and off the top.
            var thrown = 1 - Mathf.Exp(-1.5f * alive);               // the throw: fast, then arrests.
            // The throw tends to Velocity / 1.5, so 900 px/s carries 600 px. The drop term
            // 225·t²/(1+t) gives 300 px at t = 2 and grows nearly linearly after.
            var position = piece.Start + piece.Velocity * thrown / 1.5f
                + Vector2.down * (Gravity / 4 * alive * alive / (1 + alive)); // gravity builds in.
            // Sways up to 30 px either side.
            position.x += Mathf.Sin(alive * piece.Flutter) * 30;
            piece.Rect.localPosition = position;
            piece.Rect.localRotation = Quaternion.Euler(0, 0, piece.Spin * alive);
            // X scale swings through −1 to 1, so the piece looks as if it turns over.
            piece.Rect.localScale = new Vector3(Mathf.Cos(alive * piece.Flutter), 1, 1);
        }
    }

    class Piece
    {
        public RectTransform Rect;
        public Vector2 Start, Velocity;
        public float Spin, Flutter, Delay;
    }
}
