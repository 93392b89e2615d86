// Stand-in for the Unity engine's audio, textures, sprites, Addressables and web requests: not the engine,
// just enough for the TV console's scripts to run. Nothing is drawn or heard: clips are silent and timed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

    /// <summary>A silent clip: it has samples, a frequency and so a length, and nothing to hear.</summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

        /// <summary>
        /// The clip is marked loaded at once and success is always reported, whereas Unity can load
        /// in the background and report Loading in the meantime.
        /// </summary>
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }

        /// <summary>
        /// The stream argument is ignored here, whereas Unity uses it to make a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, loadState = AudioDataLoadState.Loaded };

        /// <summary>The placeholder for missing art: a second of silence, not yet loaded.</summary>
        internal static AudioClip Silent(string name, float seconds = 1)
        {
            var clip = Create(name, (int)(44100 * seconds), 1, 44100, false);
            clip.loadState = AudioDataLoadState.Unloaded;
            return clip;
        }

        /// <summary>Fills an asset's clip fields (single clips and arrays) with placeholders.</summary>
        internal static T Fill<T>(T asset)
        {
            for (var t = asset.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (f.FieldType == typeof(AudioClip)) f.SetValue(asset, Silent(f.Name));
                    else if (f.FieldType == typeof(AudioClip[])) f.SetValue(asset, Enumerable.Range(1, 3).Select(i => Silent($"{f.Name}-{i}")).ToArray());
                }
            return asset;
        }
    }

    /// <summary>Plays by the clock: it is playing while its clip's length has not run out since it started.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        double startedAt;
        bool playing;

        static double Now => AudioSettings.dspTime;
        public bool isPlaying => playing && clip != null && (loop || Now < startedAt || Now - startedAt < clip.length);

        public float time
        {
            get
            {
                if (!isPlaying || Now < startedAt) return 0;
                var t = (float)(Now - startedAt);
                return loop && clip.length > 0 ? t % clip.length : t;
            }
            set => startedAt = Now - value;
        }

        public void Play() => PlayScheduled(Now);
        public void PlayScheduled(double dspTime) { startedAt = dspTime; playing = clip != null; }
        public void Stop() => playing = false;

        /// <summary>One-shots overlap and don't touch clip or isPlaying.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock: the player's unscaled time, so stepped tests and real time agree.</summary>
        public static double dspTime => Time.clock;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Keeps its pixels, so what a script drew (a QR code) can be read back.</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
        /// <summary>
        /// An array of any length is accepted here without being checked against width × height,
        /// unlike Unity, which throws on a wrong count.
        /// </summary>
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// This does nothing here, whereas in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = Color.black;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>A load under way (here, always already done).</summary>
    public struct AsyncOperationHandle<T>
    {
        readonly Task<T> task;
        internal AsyncOperationHandle(Task<T> task) => this.task = task;
        public Task<T> Task => task;
        public bool IsDone => task.IsCompleted;
        public T Result => task.IsCompletedSuccessfully ? task.Result : default;
        public AsyncOperationStatus Status => !task.IsCompleted ? AsyncOperationStatus.None
            : task.IsCompletedSuccessfully ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
        public Awaitable<T> ToAwaitable(MonoBehaviour owner) => new(task);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>Assets by address. There is no art here: clips are silent placeholders, and a ScriptableObject asset
    /// comes with every clip field filled with them.</summary>
    public static class Addressables
    {
        static readonly Dictionary<(Type, string), object> loaded = new();

        /// <summary>
        /// A key with no asset still succeeds here, with a null result unless T is AudioClip or a
        /// ScriptableObject type. In Unity, an unknown key makes the operation fail.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            lock (loaded)
            {
                var id = (typeof(T), key?.ToString() ?? "");
                if (!loaded.TryGetValue(id, out var asset) || asset is Object { destroyed: true })
                {
                    asset = typeof(T) == typeof(AudioClip) ? AudioClip.Silent(id.Item2)
                        : typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? AudioClip.Fill(ScriptableObject.CreateInstance(typeof(T)))
                        : null;
                    if (asset is Object o) o.name = id.Item2;
                    loaded[id] = asset;
                }
                return new(Task.FromResult((T)asset));
            }
        }

        /// <summary>Finds nothing: no address has assets of its own beyond the regular ones.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) =>
            new(Task.FromResult<IList<IResourceLocation>>(new List<IResourceLocation>()));

        internal static void Forget() { lock (loaded) loaded.Clear(); }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>A real HTTP GET; awaiting its send resumes on the main thread.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(30) };

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;

        public UnityWebRequestAsyncOperation SendWebRequest() => new(this, Send());

        async Task Send()
        {
            try
            {
                using var response = await http.SendAsync(new HttpRequestMessage(new HttpMethod(method), url)).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.data = data;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : e.Message;
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// This is empty here, whereas Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation
    {
        readonly Task sending;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task sending) { webRequest = request; this.sending = sending; }
        public UnityWebRequest webRequest { get; }
        public bool isDone => sending.IsCompleted;
        public TaskAwaiter GetAwaiter() => sending.GetAwaiter();
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    /// <summary>There is no decoder: what arrives becomes a second of silence named after the address.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string uri;
        public DownloadHandlerAudioClip(string uri, AudioType audioType) => this.uri = uri;
        public AudioClip audioClip => data == null ? null : AudioClip.Silent(Path.GetFileNameWithoutExtension(uri.Split('?')[0]));
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
