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

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public bool isVisible;
        public int lineNumber;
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
    }

    public struct TMP_MeshInfo
    {
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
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

        public bool havePropertiesChanged { get; set; }

        public FontStyles fontStyle { get; set; }

        public bool richText { get; set; } = true;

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

        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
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

    public static class TMP_TextUtilities
    {
        // The link under the pointer: here, the link a console click pointed at, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return text == null ? -1 : text.PointedLink;
        }
    }

    public static class TMPro_ExtensionMethods
    {
        public static Color32 Tint(this Color32 c1, float tint)
        {
            return new Color32((byte)Mathf.Clamp(c1.r * tint, 0f, 255f), (byte)Mathf.Clamp(c1.g * tint, 0f, 255f), (byte)Mathf.Clamp(c1.b * tint, 0f, 255f), c1.a);
        }
    }
}
