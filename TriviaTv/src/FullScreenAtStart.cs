using UnityEngine;

/// <summary>
/// Before the first scene loads, lays a borderless full-screen window across
/// the main display at its own resolution. Not in the editor, and not on
/// WebGL.
/// </summary>
public static class FullScreenAtStart
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void GoFullScreen()
    {
        // Only other players are resized. The editor and WebGL builds keep the window or canvas
        // they already have.
        if (Application.isEditor || Application.platform == RuntimePlatform.WebGLPlayer)
            return;
        // Display.main, not Screen.currentResolution: the display's own
        // resolution, whatever the window was left at.
        Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
    }
}
