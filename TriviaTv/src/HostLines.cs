/*
 * Looks up the host's spoken text by clip name, using a dictionary parsed from the Host/host-lines
 * resource the first time All is read and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HostLines
{
    public static Dictionary<string, string[]> All => all ??=
        GameSettings.Parse<Dictionary<string, string[]>>(Resources.Load<TextAsset>("Host/host-lines").text);


    private static Dictionary<string, string[]> all;

    /// <summary>
    /// Splits at the last dash and uses a 1-based index, so "intro-3" returns the third entry under
    /// "intro".
    /// </summary>
    public static string Text(string clip)
    {
        var at = clip.LastIndexOf('-');
        return All[clip[..at]][int.Parse(clip[(at + 1)..]) - 1];
    }
}
