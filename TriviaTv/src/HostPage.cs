using System.Runtime.InteropServices;

public static class HostPage
{
#if !UNITY_EDITOR && UNITY_WEBGL
    [DllImport("__Internal")]
    private static extern void hostReady();

    [DllImport("__Internal")]
    private static extern int hostSoundRunning();
#endif

    public static void Ready()
    {
#if !UNITY_EDITOR && UNITY_WEBGL
        hostReady();
#endif
    }

    #if !UNITY_EDITOR && UNITY_WEBGL
    public static bool SoundRunning => hostSoundRunning() != 0;
    #else
    public static bool SoundRunning => true;
    #endif
}
