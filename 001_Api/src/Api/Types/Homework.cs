/*
 * A server homework record on top of HomeworkBase. It fetches its exercise sequence through
 * HomeworkApi, picking the multiplication request when the type is Mult. It also formats its play
 * time, date, type and topic for display. GetJsonDictionary turns the raw JSON kept in _json into
 * string pairs, and SetOldGameType maps older type names back to the current ones.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Api.Types
{
    public class Homework : HomeworkBase
    {
        public int id;

        public string created;
        public string updated;

        public int user_id;

        public int playtime;

        public int start_time;
        public int min_time;
        public int max_time;
        public int order;

        public int? start_number;

        public int hw_age;

        /// <summary>
        /// Excluded from serialization. It is read by GetJsonDictionary and must hold a JSON
        /// object.
        /// </summary>
        [JsonIgnore] public JToken _json;

        public void GetSequence(Action<GameSequence> callback)
        {
            if (HomeworkType == GameType.Mult)
            {
                // The multiplication request returns an "AxB" string, which is wrapped in a Mult
                // GameSequence. Only this branch allows a null callback.
                HomeworkApi.GetMultSequence(this, s=>callback?.Invoke(new GameSequence(s)));
                return;
            }
            
            HomeworkApi.GetSequence(this, callback);
        }

        public string GetPlayTime()
        {
            // playtime is added as seconds to the minimum DateTime. "mm:ss" drops whole hours, so
            // 3725 gives "02:05".
            var startTime = new DateTime();
            startTime = startTime.AddSeconds(playtime);

            return startTime.ToString("mm:ss", CultureInfo.InvariantCulture);
        }

        public string GetGameTypeLocalization()
        {
            switch (HomeworkType)
            {
                case GameType.Ded:
                    return Session.GetLanguageString("MiniGameName0");
                case GameType.Flash:
                    return Session.GetLanguageString("MiniGameName1");
                case GameType.FlashMinus:
                    return Session.GetLanguageString("MiniGameName2");
                case GameType.Mult:
                    return Session.GetLanguageString("MiniGameName4");
                default:
                    return string.Empty;
            }
        }
        
		public string GetGameTopicLocalization()
        {
            var topicName = string.Empty;

            int level;
            // "FB" is tested before "F". "FB3" gives the topicLevel4 text followed by " 3".
            if (game_topic.StartsWith("FB"))
            {
                topicName = Session.GetLanguageString("topicLevel4");
                level = GetLevel("FB");
            }
			else if (game_topic.StartsWith("S"))
			{
			    topicName = Session.GetLanguageString("topicLevel1");
			    level = GetLevel("S");
			}
			else if (game_topic.StartsWith("F"))
			{
			    topicName = Session.GetLanguageString("topicLevel3");
			    // Every branch except FB passes "S" only for its length, so it strips exactly one
			    // character, matching any one-letter prefix.
			    level = GetLevel("S");
			}
			else if (game_topic.StartsWith("B"))
			{
			    topicName = Session.GetLanguageString("topicLevel2");
			    level = GetLevel("S");
			}
			else if (game_topic.StartsWith("M"))
			{
			    topicName = Session.GetLanguageString("MiniGameName4");
			    level = GetLevel("S");
			}
			else
			{
			    // An unknown prefix leaves the name empty, so "X5" gives " 5".
			    level = GetLevel("S");
			}
            
            return $"{topicName} {level}";
        }

        internal System.Collections.Generic.Dictionary<string, string> GetJsonDictionary()
        {
            var dict = new System.Collections.Generic.Dictionary<string, string>();

            foreach (var child in _json)
            {
                // The cast needs every child to be a property, that is, _json must be a JSON
                // object.
                var prop = (JProperty) child;
                if (prop.Value.Type == JTokenType.Boolean)
                {
                    var v = prop.Value.ToString(Formatting.None);
                    // Booleans go through ApiUtils.ToBoolString. Other non-string values use
                    // compact JSON with surrounding quotes trimmed.
                    dict[prop.Name] = ApiUtils.ToBoolString(v == "true");
                }
                else if (prop.Value.Type == JTokenType.String)
                {
                    dict[prop.Name] = prop.Value.ToString();
                }
                else
                    dict[prop.Name] = prop.Value.ToString(Formatting.None).Trim('"');
            }

            // "age" is taken from hw_age only when the JSON did not already supply it.
            if (!dict.ContainsKey("age"))
            {
                dict.Add("age", hw_age.ToString());
            }

            return dict;
        }

        private int GetLevel(string topicLevel)
        {
            return int.Parse(game_topic.Substring(topicLevel.Length));    
        }
        
        public string GetAllowedMultipliers()
        {
            // One-element list, so "M7" serializes to "[7]".
            var multipliers = new[]
            {
                GetAllowedMultiplier()
            };

            return JsonConvert.SerializeObject(multipliers);
        }

        public int GetAllowedMultiplier()
        {
            // Drops the first character and parses the rest, and throws if it is not an integer.
            return int.Parse(game_topic.Substring(1));
        }

        public string GetDateString()
        {
            if (string.IsNullOrEmpty(date)) return string.Empty;
            
            // Keeps the text before 'T'. If there is no 'T', or 'T' is the first character, the
            // whole string is returned.
            var posT = date.IndexOf('T');
            return posT > 0 ? date.Substring(0, posT) : date;
        }

        public void SetOldGameType(GameType gameType)
        {
            // The reverse of GetOldHomeworkType. Any other value leaves game_type as it was.
            switch (gameType)
            {
                case GameType.PlusMinus:
                    game_type = GameType.Ded.ToString();
                    break;
                case GameType.Plus:
                    game_type = GameType.Flash.ToString();
                    break;
                case GameType.Minus:
                    game_type = GameType.FlashMinus.ToString();
                    break;
                case GameType.Multiply:
                    game_type = GameType.Mult.ToString();
                    break;
            }
        }
    }
}
