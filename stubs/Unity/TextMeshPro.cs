// Stand-in for TextMeshPro: not the package, just enough for the TV console's scripts to run. Its layout is a plain
// one: lines split at line breaks, a fixed advance per character, a line height from the font size and lineSpacing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
        public float meanLine { get; set; }
        public float ascentLine { get; set; }
        public float descentLine { get; set; }
        public float lineHeight { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, MidlineLeft, Midline, MidlineRight }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    /// <summary>The one font: its face is in em fractions of its point size, matching the layout below.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public FaceInfo faceInfo { get; set; }
        internal static readonly TMP_FontAsset Default = new()
        {
            name = "Default",
            faceInfo = new FaceInfo { pointSize = 100, ascentLine = 80, descentLine = -20, meanLine = 40, lineHeight = 100 },
        };
    }

    public struct Extents
    {
        public Vector2 min, max;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex, materialReferenceIndex, lineNumber;
        public Vector3 bottomLeft, topRight;
        public float baseLine, ascender, descender;
        public Color32 color;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex, lastCharacterIndex, characterCount;
        public float ascender, descender, baseline, lineHeight, width;
        public Extents lineExtents;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public int vertexCount;
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        public int linkTextfirstCharacterIndex, linkTextLength;
        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public int characterCount, lineCount, linkCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[4];
        public TMP_MeshInfo[] meshInfo = { new() { vertices = new Vector3[0], colors32 = new Color32[0] } };
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TMP_Text : MaskableGraphic
    {
        /// <summary>Each character's advance, as a share of the font size.</summary>
        const float Advance = 0.5f, Ascent = 0.8f, Descent = -0.2f;

        string m_text = "";
        TMP_FontAsset m_font;
        float m_fontSize = 36, m_fontSizeMin = 18, m_fontSizeMax = 72, m_lineSpacing;
        bool m_richText = true, m_autoSize;
        Vector4 m_margin;
        TextAlignmentOptions m_alignment = TextAlignmentOptions.TopLeft;
        [NonSerialized] TMP_TextInfo info;
        [NonSerialized] Bounds bounds;
        [NonSerialized] float widest;

        /// <summary>
        /// Only the setters below drop the cached layout, so resizing the RectTransform or changing
        /// color leaves the old layout in place until ForceMeshUpdate; TextMeshPro rebuilds itself
        /// when its rect or colour changes.
        /// </summary>
        T Set<T>(ref T field, T value) { info = null; return field = value; }

        /// <summary>Kept as set, tags and all.</summary>
        public string text { get => m_text; set => Set(ref m_text, value ?? ""); }
        /// <summary>
        /// A font set here is kept and handed back, but Layout never reads it: every font measures
        /// by the fixed shares above, unlike TextMeshPro, which uses the font's glyph metrics.
        /// </summary>
        public TMP_FontAsset font { get => m_font ? m_font : TMP_FontAsset.Default; set => Set(ref m_font, value); }
        public float fontSize { get => m_fontSize; set => Set(ref m_fontSize, value); }
        public float fontSizeMin { get => m_fontSizeMin; set => Set(ref m_fontSizeMin, value); }
        public float fontSizeMax { get => m_fontSizeMax; set => Set(ref m_fontSizeMax, value); }
        public bool enableAutoSizing { get => m_autoSize; set => Set(ref m_autoSize, value); }
        public float lineSpacing { get => m_lineSpacing; set => Set(ref m_lineSpacing, value); }
        public bool richText { get => m_richText; set => Set(ref m_richText, value); }
        public Vector4 margin { get => m_margin; set => Set(ref m_margin, value); }
        public TextAlignmentOptions alignment { get => m_alignment; set => Set(ref m_alignment, value); }
        /// <summary>
        /// Overflow and wrapping modes are stored but never read: lines break only at line breaks
        /// and may run past the rect, unlike TextMeshPro, which wraps at the rect's width under
        /// Normal and applies the overflow mode.
        /// </summary>
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        /// <summary>The last layout; laid out afresh when something changed since.</summary>
        public TMP_TextInfo textInfo => info ?? Layout();
        public Bounds textBounds { get { if (info == null) Layout(); return bounds; } }
        public float preferredWidth { get { if (info == null) Layout(); return widest + margin.x + margin.z; } }

        /// <summary>
        /// Both arguments are ignored and the text is always laid out, even on an inactive object;
        /// TextMeshPro skips an inactive object unless ignoreActiveState is true.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => Layout();

        /// <summary>Nothing is drawn; the vertices stay as the script left them until the next layout.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public void UpdateVertexData() { }

        /// <summary>What the screen shows: tags dropped when richText is on, noparse content kept, clear characters left out.</summary>
        internal string VisibleText => new(Parse(out _, out _).Where(c => c.colour.a > 0).Select(c => c.c).ToArray());

        List<(char c, Color32 colour)> Parse(out List<TMP_LinkInfo> links, out int linkCount)
        {
            var chars = new List<(char, Color32)>();
            links = new List<TMP_LinkInfo>();
            var colours = new Stack<Color32>();
            Color32 colour = color;
            bool noparse = false;
            var s = m_text;
            for (int i = 0; i < s.Length; i++)
            {
                int end;
                if (m_richText && s[i] == '<' && (end = s.IndexOf('>', i)) > i + 1)
                {
                    var tag = s[(i + 1)..end];
                    // Of the rich-text tags only noparse, color, alpha and link change anything
                    // here; other tags that pass this test, such as b, i or size, are simply
                    // dropped, unlike TextMeshPro, which applies them.
                    if (noparse ? tag == "/noparse" : char.IsLetter(tag[0]) || tag[0] is '/' or '#')
                    {
                        i = end;
                        var value = tag.Contains('=') ? tag[(tag.IndexOf('=') + 1)..].Trim('"') : "";
                        if (tag == "noparse" || tag == "/noparse") noparse = tag == "noparse";
                        else if (tag.StartsWith("color="))
                        {
                            colours.Push(colour);
                            if (ColorUtility.TryParseHtmlString(value, out var c)) colour = c;
                        }
                        else if (tag == "/color" && colours.Count > 0) colour = colours.Pop();
                        else if (tag.StartsWith("alpha=#"))
                        {
                            colours.Push(colour);
                            colour.a = Convert.ToByte(value[1..], 16);
                        }
                        else if (tag == "/alpha" && colours.Count > 0) colour = colours.Pop();
                        else if (tag.StartsWith("link=")) links.Add(new TMP_LinkInfo { id = value, linkTextfirstCharacterIndex = chars.Count });
                        else if (tag == "/link" && links.Count > 0 && links[^1].linkTextLength == 0)
                            links[^1] = links[^1] with { linkTextLength = chars.Count - links[^1].linkTextfirstCharacterIndex };
                        continue;
                    }
                }
                chars.Add((s[i], colour));
            }
            linkCount = links.Count;
            return chars;
        }

        /// <summary>Lays out the visible characters inside the rect less its margins, as the alignment says.</summary>
        TMP_TextInfo Layout()
        {
            var chars = Parse(out var links, out var linkCount);
            var lines = new List<(int first, int last)>();
            for (int start = 0, i = 0; chars.Count > 0 && i <= chars.Count; i++)
                if (i == chars.Count || chars[i].c == '\n') { lines.Add((start, Math.Min(i, chars.Count - 1))); start = i + 1; }
            var box = rectTransform.rect;
            float left = box.xMin + margin.x, right = box.xMax - margin.z, top = box.yMax - margin.y, bottom = box.yMin + margin.w;
            int longest = lines.Count == 0 ? 0 : lines.Max(l => Count(chars, l));
            if (m_autoSize && lines.Count > 0)
            {
                // The auto size is found in one step from the line count and the longest line, so
                // it can differ from the size TextMeshPro's own fitting search settles on.
                var fit = Math.Min((top - bottom) / (lines.Count * (1 + m_lineSpacing / 100)), longest > 0 ? (right - left) / (longest * Advance) : m_fontSizeMax);
                m_fontSize = Mathf.Clamp(Math.Min(fit, m_fontSizeMax), m_fontSizeMin, m_fontSizeMax);
            }
            float size = m_fontSize, advance = size * Advance, pitch = size * (1 + m_lineSpacing / 100);
            var name = m_alignment.ToString();
            var block = lines.Count == 0 ? 0 : (lines.Count - 1) * pitch + size;
            var firstBase = (name.StartsWith("Top") ? top : name.StartsWith("Bottom") ? bottom + block : (top + bottom + block) / 2) - Ascent * size;

            var result = new TMP_TextInfo
            {
                characterCount = chars.Count, lineCount = lines.Count, linkCount = linkCount, linkInfo = links.ToArray(),
                characterInfo = new TMP_CharacterInfo[Math.Max(8, chars.Count)],
                lineInfo = new TMP_LineInfo[Math.Max(4, lines.Count)],
            };
            var vertices = new List<Vector3>();
            var colours = new List<Color32>();
            bool any = false;
            Vector3 low = default, high = default;
            widest = 0;
            for (int l = 0; l < lines.Count; l++)
            {
                var (first, last) = lines[l];
                float baseline = firstBase - l * pitch, width = Count(chars, lines[l]) * advance;
                float x = name.EndsWith("Left") ? left : name.EndsWith("Right") ? right - width : (left + right - width) / 2;
                widest = Math.Max(widest, width);
                result.lineInfo[l] = new TMP_LineInfo
                {
                    firstCharacterIndex = first, lastCharacterIndex = last, characterCount = last - first + 1,
                    baseline = baseline, ascender = baseline + Ascent * size, descender = baseline + Descent * size,
                    lineHeight = pitch, width = width,
                    lineExtents = new Extents { min = new(x, baseline + Descent * size), max = new(x + width, baseline + Ascent * size) },
                };
                for (int i = first; i <= last; i++)
                {
                    var (c, colour) = chars[i];
                    var step = c == '\n' ? 0 : advance;
                    var ch = new TMP_CharacterInfo
                    {
                        character = c, isVisible = !char.IsWhiteSpace(c), lineNumber = l, color = colour,
                        bottomLeft = new Vector3(x, baseline + Descent * size), topRight = new Vector3(x + step, baseline + Ascent * size),
                        baseLine = baseline, ascender = baseline + Ascent * size, descender = baseline + Descent * size,
                        vertexIndex = vertices.Count,
                    };
                    if (ch.isVisible)
                    {
                        vertices.AddRange(new[] { ch.bottomLeft, new Vector3(x, ch.topRight.y), ch.topRight, new Vector3(x + step, ch.bottomLeft.y) });
                        colours.AddRange(Enumerable.Repeat(colour, 4));
                        low = any ? Vector3.Min(low, ch.bottomLeft) : ch.bottomLeft;
                        high = any ? Vector3.Max(high, ch.topRight) : ch.topRight;
                        any = true;
                    }
                    result.characterInfo[i] = ch;
                    x += step;
                }
            }
            result.meshInfo[0] = new TMP_MeshInfo { vertices = vertices.ToArray(), colors32 = colours.ToArray(), vertexCount = vertices.Count };
            bounds = new Bounds((low + high) * 0.5f, high - low);
            return info = result;
        }

        static int Count(List<(char c, Color32)> chars, (int first, int last) line) =>
            Enumerable.Range(line.first, line.last - line.first + 1).Count(i => chars[i].c != '\n');
    }

    public class TextMeshProUGUI : TMP_Text { }
}
