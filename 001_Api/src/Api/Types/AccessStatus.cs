/*
 * Maps topic codes, made of a letter prefix and a number, to plain integer topic ids and back.
 * GetOldTopic is the core conversion: TopicIdToNew searches the keys of
 * SorobanUtility.allowedExamples with it, and OldMultTopicToNormal undoes the offset used for "M"
 * topics. status, game_topic and digits hold the object read by UserApi.GetLastTopic.
 */
using System.Collections.Generic;
using System.Linq;

namespace Api.Types
{	
    public class AccessStatus
    {
        public bool status;
        public string game_topic;		
		public int digits;
		/// <summary>
		/// Position in this list is what an "M" topic number becomes, e.g. 11 is at index 1.
		/// </summary>
		static List<int> multTopics = new List<int>() { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 };
		
		public int GetOldTopic()
        {
            return GetOldTopic(game_topic);
        }
		
		private static int GetOldTopic(string topic)
		{
			int topicId;
			int oldTopic = 0;
			// "FB" must be tested before "F", since "FB..." also starts with "F". Examples: "FB3"
			// gives 18, "F4" gives 17, "B2" gives 10, "M11" gives 54, and "S1" gives -1, which is
			// clamped to 0.
			if (topic.StartsWith("FB"))
			{
				topicId =  GetLevel(topic, "FB");				
				oldTopic = 15 + topicId;
			}
			else if (topic.StartsWith("S"))
			{
				topicId =  GetLevel(topic, "S");
				oldTopic = topicId - 2;
			}
			else if (topic.StartsWith("F"))
			{
				topicId =  GetLevel(topic, "F");
				oldTopic = 21 - topicId;
			}
			else if (topic.StartsWith("B"))
			{
				topicId =  GetLevel(topic, "B");
				oldTopic = 12 - topicId;
			}
			else if (topic.StartsWith("M"))
			{
				topicId =  GetLevel(topic, "M");
				// An M number missing from multTopics gives index -1, so the result is 52.
				var idx = multTopics.IndexOf(topicId);
				oldTopic = 53 + idx;
			}
			// Unknown prefixes also end here as 0.
			return oldTopic < 0 ? 0 : oldTopic;
		}

		private static int GetLevel(string topic, string topicLevel)
		{
			return int.Parse(topic.Substring(topicLevel.Length));
		}
		
		public static int OldMultTopicToNormal(int maxTopicId)
		{
			var value = maxTopicId - 53;
			if(value < 0) value = 0;
			
			// Example: 55 gives value 2 and looks up 4, found at index 8, so 8 is returned. 61
			// gives value 8 and looks up 11, so 1 is returned. If the number is not found, value
			// itself is returned.
			var index = multTopics.IndexOf(value + (value >= 8 ? 3 : 2));
			if(index >= 0)
				value = index;
			return value;
		}
		
		public static string OldTopicToNew(GameType type, Topic topic)
		{
			string title;
			SorobanUtility.GetTopicShortName(type, topic.data, out title);
			return title;
		}
		
		public static string TopicIdToNew(int topicId)
		{
			// The first key is skipped. If no key matches, the last key is returned.
			var allowedExamples = SorobanUtility.allowedExamples.Keys.Skip(1);
			foreach(string allowedExample in allowedExamples)
			{
				if(GetOldTopic(allowedExample) == topicId)
					return allowedExample;
			}
			return allowedExamples.Last();
		}
    }	
}
