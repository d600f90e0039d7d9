// Stand-in for TextMeshPro (TMPro): text components, their text info (characters, links, vertex colours)
// and the link lookup. Nothing is drawn. The text info is made from the text's rich-text tags: every
// character outside a tag is one character with a quad of four vertices in mesh 0.
// The pointer of this stand-in is the console: a console click on a text with links points at its first
// link, and FindIntersectingLink then gives that link's index.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        TopFlush = 272,
        TopGeoAligned = 288,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        Flush = 528,
        CenterGeoAligned = 544,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        BottomFlush = 1040,
        BottomGeoAligned = 1056,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        BaselineJustified = 2056,
        BaselineFlush = 2064,
        BaselineGeoAligned = 2080,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        MidlineJustified = 4104,
        MidlineFlush = 4112,
        MidlineGeoAligned = 4128,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196,
        CaplineJustified = 8200,
        CaplineFlush = 8208,
        CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }

    public class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public Material material;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public bool isVisible;
        public int lineNumber;
        public int pageNumber;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Color32 color;
        public FontStyles style;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID()
        {
            return linkId ?? "";
        }

        public string GetLinkText()
        {
            return linkText ?? "";
        }
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        public void Clear()
        {
            characterCount = 0;
            spaceCount = 0;
            wordCount = 0;
            linkCount = 0;
            lineCount = 0;
            pageCount = 0;
            spriteCount = 0;
        }
    }

    public abstract class TMP_Text : MaskableGraphic, IConsoleControl
    {
        static readonly Regex tagPattern = new Regex(
            @"<(/?)(b|i|u|s|color|size|link|br|sup|sub|mark|font|align|alpha|cspace|indent|line-height|line-indent|lowercase|uppercase|allcaps|smallcaps|margin|mspace|nobr|noparse|page|pos|rotate|sprite|style|voffset|width|material|gradient|#[0-9a-fA-F]{3,8})(=[^<>]*|\s[^<>]*)?>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        protected string m_text = "";
        TMP_TextInfo m_TextInfo;
        string infoFor;
        int pointedLink = -1;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
                havePropertiesChanged = true;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, float arg0)
        {
            text = Format(sourceText, arg0);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = Format(sourceText, arg0, arg1);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = Format(sourceText, arg0, arg1, arg2);
        }

        // TMP's {0}, {0:2} (decimals) placeholders.
        static string Format(string source, params float[] args)
        {
            return Regex.Replace(source ?? "", @"\{(\d)(?::(\d))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length)
                    return m.Value;
                string digits = m.Groups[2].Success ? m.Groups[2].Value : "0";
                return args[i].ToString("F" + digits, System.Globalization.CultureInfo.InvariantCulture);
            });
        }

        public string GetParsedText()
        {
            if (!richText)
                return m_text;
            return tagPattern.Replace(m_text.Replace("<br>", "\n"), "");
        }

        public bool havePropertiesChanged { get; set; }

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public Material fontMaterial
        {
            get { return fontSharedMaterial; }
            set { fontSharedMaterial = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        public Color outlineColor { get; set; } = Color.black;

        public float outlineWidth { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool richText { get; set; } = true;

        public bool enableWordWrapping { get; set; } = true;

        public TextOverflowModes overflowMode { get; set; }

        public bool isTextOverflowing
        {
            get { return false; }
        }

        public Vector4 margin { get; set; }

        public float characterSpacing { get; set; }

        public float wordSpacing { get; set; }

        public float lineSpacing { get; set; }

        public float paragraphSpacing { get; set; }

        public int maxVisibleCharacters { get; set; } = 99999;

        public int maxVisibleWords { get; set; } = 99999;

        public int maxVisibleLines { get; set; } = 99999;

        public int firstVisibleCharacter { get; set; }

        public int pageToDisplay { get; set; } = 1;

        public bool isRightToLeftText { get; set; }

        public bool enableKerning { get; set; } = true;

        public bool extraPadding { get; set; }

        public bool parseCtrlCharacters { get; set; } = true;

        public float preferredWidth
        {
            get { return GetParsedText().Length * fontSize * 0.5f; }
        }

        public float preferredHeight
        {
            get { return fontSize * 1.2f * GetParsedText().Split('\n').Length; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || infoFor != m_text)
                    ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        public virtual void ForceMeshUpdate()
        {
            m_TextInfo = BuildTextInfo();
            infoFor = m_text;
            havePropertiesChanged = false;
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            ForceMeshUpdate();
        }

        public virtual void UpdateVertexData()
        {
        }

        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        public virtual void UpdateMeshPadding()
        {
        }

        // Characters outside the tags, and the <link> tags with the characters they hold.
        TMP_TextInfo BuildTextInfo()
        {
            var info = new TMP_TextInfo(this);
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var openLinks = new Stack<int>();
            Color32 vertexColor = color;
            string source = m_text;
            int i = 0;
            int line = 0;
            while (i < source.Length)
            {
                Match tag = richText && source[i] == '<' ? tagPattern.Match(source, i) : null;
                if (tag != null && tag.Success && tag.Index == i)
                {
                    string name = tag.Groups[2].Value.ToLowerInvariant();
                    bool closing = tag.Groups[1].Value == "/";
                    if (name == "br" && !closing)
                    {
                        chars.Add(new TMP_CharacterInfo { character = '\n', index = i, stringLength = tag.Length, lineNumber = line, vertexIndex = chars.Count * 4, color = vertexColor });
                        line++;
                    }
                    else if (name == "link" && !closing)
                    {
                        string id = tag.Groups[3].Value.TrimStart('=').Trim();
                        int idStart = tag.Groups[3].Index + 1;
                        if (id.Length >= 2 && (id[0] == '"' || id[0] == '\'') && id[id.Length - 1] == id[0])
                        {
                            id = id.Substring(1, id.Length - 2);
                            idStart++;
                        }
                        links.Add(new TMP_LinkInfo
                        {
                            textComponent = this,
                            hashCode = id.GetHashCode(),
                            linkId = id,
                            linkIdFirstCharacterIndex = idStart,
                            linkIdLength = id.Length,
                            linkTextfirstCharacterIndex = chars.Count
                        });
                        openLinks.Push(links.Count - 1);
                    }
                    else if (name == "link" && closing && openLinks.Count > 0)
                    {
                        int k = openLinks.Pop();
                        TMP_LinkInfo link = links[k];
                        link.linkTextLength = chars.Count - link.linkTextfirstCharacterIndex;
                        var sb = new System.Text.StringBuilder();
                        for (int c = link.linkTextfirstCharacterIndex; c < chars.Count; c++)
                            sb.Append(chars[c].character);
                        link.linkText = sb.ToString();
                        links[k] = link;
                    }
                    i += tag.Length;
                    continue;
                }
                char ch = source[i];
                chars.Add(new TMP_CharacterInfo
                {
                    character = ch,
                    index = i,
                    stringLength = 1,
                    isVisible = !char.IsWhiteSpace(ch) && !char.IsControl(ch),
                    lineNumber = line,
                    materialReferenceIndex = 0,
                    vertexIndex = chars.Count * 4,
                    color = vertexColor,
                    style = fontStyle
                });
                if (ch == '\n')
                    line++;
                i++;
            }
            // A link left open runs to the end of the text.
            while (openLinks.Count > 0)
            {
                int k = openLinks.Pop();
                TMP_LinkInfo link = links[k];
                link.linkTextLength = chars.Count - link.linkTextfirstCharacterIndex;
                links[k] = link;
            }
            info.characterCount = chars.Count;
            info.characterInfo = chars.Count >= 8 ? chars.ToArray() : Pad(chars);
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            info.lineCount = chars.Count == 0 ? 0 : line + 1;
            info.pageCount = 1;
            info.materialCount = 1;
            var colors = new Color32[chars.Count * 4];
            for (int v = 0; v < colors.Length; v++)
                colors[v] = vertexColor;
            info.meshInfo = new[]
            {
                new TMP_MeshInfo { vertexCount = colors.Length, vertices = new Vector3[colors.Length], colors32 = colors }
            };
            int words = 0;
            bool inWord = false;
            foreach (TMP_CharacterInfo c in chars)
            {
                if (char.IsLetterOrDigit(c.character))
                {
                    if (!inWord)
                        words++;
                    inWord = true;
                }
                else
                {
                    if (c.character == ' ')
                        info.spaceCount++;
                    inWord = false;
                }
            }
            info.wordCount = words;
            return info;
        }

        static TMP_CharacterInfo[] Pad(List<TMP_CharacterInfo> chars)
        {
            var a = new TMP_CharacterInfo[8];
            chars.CopyTo(a);
            return a;
        }

        // The console's pointer is over the first link (if the text has one).
        internal void PointAtFirstLink()
        {
            pointedLink = textInfo.linkCount > 0 ? 0 : -1;
        }

        internal int PointedLink
        {
            get { return pointedLink >= 0 && pointedLink < textInfo.linkCount ? pointedLink : -1; }
        }

        public override string Describe()
        {
            return "Text " + ConsoleUI.Quote(m_text);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public MeshRenderer renderer
        {
            get { return GetComponent<MeshRenderer>(); }
        }

        public int sortingOrder { get; set; }
    }

    public static class TMP_TextUtilities
    {
        // The link under the pointer: here, the link a console click pointed at, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return text == null ? -1 : text.PointedLink;
        }

        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
        {
            return -1;
        }

        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }

        public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera)
        {
            return false;
        }
    }

    public static class TMPro_ExtensionMethods
    {
        public static Color32 Tint(this Color32 c1, float tint)
        {
            return new Color32((byte)Mathf.Clamp(c1.r * tint, 0f, 255f), (byte)Mathf.Clamp(c1.g * tint, 0f, 255f), (byte)Mathf.Clamp(c1.b * tint, 0f, 255f), c1.a);
        }

        public static Color Tint(this Color c1, float tint)
        {
            return new Color(Mathf.Clamp01(c1.r * tint), Mathf.Clamp01(c1.g * tint), Mathf.Clamp01(c1.b * tint), c1.a);
        }
    }
}
