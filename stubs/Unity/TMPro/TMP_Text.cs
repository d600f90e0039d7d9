// Stand-in for TextMeshPro (TMPro): text components, their text info (characters, links, vertex colours)
// and the link lookup. Nothing is drawn. The text info is made from the text's rich-text tags: every
// character outside a tag is one character with a quad of four vertices in mesh 0.
// The pointer of this stand-in is the console: a console click on a text with links points at its first
// link, and FindIntersectingLink then gives that link's index.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags
    {
        All = 255
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID()
        {
            return linkId ?? "";
        }
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LinkInfo[] linkInfo;
        public TMP_MeshInfo[] meshInfo;
        public int linkCount => linkInfo.Length;
    }

    public abstract class TMP_Text : Graphic, IConsoleControl
    {
        static readonly Regex tagPattern = new Regex(
            @"<(/?)(b|i|u|s|color|size|link|br|sup|sub|mark|font|align|alpha|cspace|indent|line-height|line-indent|lowercase|uppercase|allcaps|smallcaps|margin|mspace|nobr|noparse|page|pos|rotate|sprite|style|voffset|width|material|gradient|#[0-9a-fA-F]{3,8})(=[^<>]*|\s[^<>]*)?>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        string m_text = "";
        TMP_TextInfo m_TextInfo;
        string infoFor;
        int pointedLink = -1;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || infoFor != m_text)
                {
                    m_TextInfo = BuildTextInfo();
                    infoFor = m_text;
                }
                return m_TextInfo;
            }
        }

        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        // Characters outside the tags, and the <link> tags with the characters they hold.
        TMP_TextInfo BuildTextInfo()
        {
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var openLinks = new Stack<int>();
            string source = m_text;
            int i = 0;
            while (i < source.Length)
            {
                Match tag = source[i] == '<' ? tagPattern.Match(source, i) : null;
                if (tag != null && tag.Success && tag.Index == i)
                {
                    string name = tag.Groups[2].Value.ToLowerInvariant();
                    bool closing = tag.Groups[1].Value == "/";
                    if (name == "br" && !closing)
                        chars.Add(new TMP_CharacterInfo { vertexIndex = chars.Count * 4 });
                    else if (name == "link" && !closing)
                    {
                        string id = tag.Groups[3].Value.TrimStart('=').Trim();
                        if (id.Length >= 2 && (id[0] == '"' || id[0] == '\'') && id[id.Length - 1] == id[0])
                            id = id.Substring(1, id.Length - 2);
                        links.Add(new TMP_LinkInfo { linkId = id, linkTextfirstCharacterIndex = chars.Count });
                        openLinks.Push(links.Count - 1);
                    }
                    else if (name == "link" && closing && openLinks.Count > 0)
                        CloseLink(links, openLinks.Pop(), chars.Count);
                    i += tag.Length;
                    continue;
                }
                char ch = source[i];
                chars.Add(new TMP_CharacterInfo
                {
                    isVisible = !char.IsWhiteSpace(ch) && !char.IsControl(ch),
                    vertexIndex = chars.Count * 4
                });
                i++;
            }
            // A link left open runs to the end of the text.
            while (openLinks.Count > 0)
                CloseLink(links, openLinks.Pop(), chars.Count);
            var colors = new Color32[chars.Count * 4];
            for (int v = 0; v < colors.Length; v++)
                colors[v] = color;
            return new TMP_TextInfo
            {
                characterInfo = chars.ToArray(),
                linkInfo = links.ToArray(),
                meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } }
            };
        }

        static void CloseLink(List<TMP_LinkInfo> links, int k, int end)
        {
            TMP_LinkInfo link = links[k];
            link.linkTextLength = end - link.linkTextfirstCharacterIndex;
            links[k] = link;
        }

        // The console's pointer is over the first link (if the text has one).
        internal void PointAtFirstLink()
        {
            pointedLink = textInfo.linkInfo.Length > 0 ? 0 : -1;
        }

        internal int PointedLink
        {
            get { return pointedLink >= 0 && pointedLink < textInfo.linkInfo.Length ? pointedLink : -1; }
        }

        public override string Describe()
        {
            return "Text " + ConsoleUI.Quote(m_text);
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
