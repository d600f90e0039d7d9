/*
 * Loads localized UI strings and card texts from resources for one language. SetLanguage reads an
 * XML text asset whose root holds one element per language, each with child elements keyed by a
 * name attribute. It also reads a separate text file of numbered card lines. GetString and
 * GetCardString then look up those texts, falling back to an empty string or to a caller default.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class Lang
{
    private Dictionary<string, string> strings;
    private Dictionary<int, string> cards;

    public Lang(string path, string language)
    {
        SetLanguage(path, language);
    }

    public void SetLanguage(string path, string language)
    {
        // Belarusian uses the Russian texts and cards.
        if (language == "Belarusian")
        {
            language = "Russian";
        }

        TextAsset text = (TextAsset)Resources.Load(path, typeof(TextAsset));

        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs are not fetched while parsing.
        doc.XmlResolver = null;
        doc.LoadXml(text.text);

        strings = new Dictionary<string, string>();

        XmlElement node = doc.DocumentElement[language];        
        if (node == null)
        {
            // Falls back to the default language's element; if that is missing too, only an error
            // is logged and strings stays empty.
            node = doc.DocumentElement[Session.DEFAULT_LANGUAGE.ToString()];
        }
        if (node != null)
        {
            foreach (XmlElement element in node)
            {
                // On duplicate names the first element wins.
                if (!strings.ContainsKey(element.GetAttribute("name")))
                {
                    strings.Add(element.GetAttribute("name"), element.InnerText);
                }
            }
        }
        else
        {
            Debug.LogError("The specified language does not exist: " + language);
        }

        // Card files hold one card per line, keyed from 1 in line order. The text after the first
        // dot is stored, or the whole line when there is no dot. A language without a card file has no cards.
        string[] cardPool = Resources.Load<TextAsset>("LanguageTexts/Cards/" + language)?.text.Split(new char[] { '\n' });
        cards = new Dictionary<int, string>();
        // Example: a line "3. Hello" at index 2 is stored under key 3 as "Hello"; Trim also drops
        // a trailing carriage return.
        for (int i = 0, ii = 0, n = cardPool?.Length ?? 0; i < n; i++)
        {
            ii = cardPool[i].IndexOf(".");
            cards.Add(i + 1, cardPool[i].Substring(ii + 1).Trim());
        }
    }

    public string GetString(string name)
    {
        if (name != null && strings.ContainsKey(name))
        {
            return strings[name];
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetCardString(int card_code, string @default = "")
    {
        if (cards != null && cards.ContainsKey(card_code))
        {
            return cards[card_code];
        }        
        return @default;
    }
}
