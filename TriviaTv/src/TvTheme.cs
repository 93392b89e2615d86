using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Puts the active settings file's theme on the scene. A scene was built against
// the regular colours, so the recolour is a rename, not a retune: each regular
// colour becomes the edition's colour in its place.
//
// Awake runs before any Start, so every panel that pins its colours on Show
// does so after this has run.
[DefaultExecutionOrder(-10000)]
public class TvTheme : MonoBehaviour
{
    // How close a colour's channels must be to a regular colour's to count as it.
    const float Tolerance = 0.01f;

    void Awake()
    {
        var settings = SettingsFiles.Edition;
        // The regular edition needs nothing, as the scene is already in its colours.
        if (settings.IsRegular) return;

        var regular = new EditionTheme();
        var theme = settings.Theme;
        var fill = Map(regular, theme, "background", "panel", "track", "line", "accent", "accent-edge", "deep-accent", "pressed-accent", "soft-text", "muted-text");
        // Text is renamed only for these roles.
        var text = Map(regular, theme, "text-on-accent", "text", "accent", "soft-text", "muted-text");

        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (var graphic in root.GetComponentsInChildren<Graphic>(true))
                graphic.color = Recolour(graphic.color, graphic is TMPro.TMP_Text ? text : fill);
            foreach (var shadow in root.GetComponentsInChildren<Shadow>(true))
                shadow.effectColor = Recolour(shadow.effectColor, fill);
            foreach (var camera in root.GetComponentsInChildren<Camera>(true))
                camera.backgroundColor = Recolour(camera.backgroundColor, fill);
        }

        Debug.Log($"[Theme] {settings.Name} colours applied");
    }

    // Parsed from the regular theme's hex rather than kept as constants, so the
    // scene this recolours and the file both derive from cannot disagree by hand.
    static (Color from, Color to)[] Map(EditionTheme regular, EditionTheme theme, params string[] roles)
    {
        var from = regular.Roles().ToDictionary(r => r.Role, r => r.Value);
        var to = theme.Roles().ToDictionary(r => r.Role, r => r.Value);
        // Every listed role must exist in both themes, or the dictionary lookup throws.
        return roles.Select(role => (TvColours.Parse(from[role]), TvColours.Parse(to[role]))).ToArray();
    }

    static Color Recolour(Color colour, (Color from, Color to)[] map)
    {
        foreach (var (from, to) in map)
        {
            // A tolerance of 0.01 is about 2.5 steps out of 255.
            if (Mathf.Abs(colour.r - from.r) >= Tolerance
                || Mathf.Abs(colour.g - from.g) >= Tolerance
                || Mathf.Abs(colour.b - from.b) >= Tolerance) continue;
            // Alpha is kept, so translucent graphics stay translucent.
            return new Color(to.r, to.g, to.b, colour.a);
        }
        return colour;
    }
}
