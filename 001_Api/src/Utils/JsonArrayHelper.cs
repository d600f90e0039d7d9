/*
 * Turns a JSON array string into a typed array: SimpleJSON splits it into elements and Unity's
 * JsonUtility converts each element separately.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Utils
{
	public static class JsonArrayHelper
	{
		public static T[] FromJson<T>(string json)
		{
			// Null or empty input returns an empty array without parsing.
			if (string.IsNullOrEmpty(json))
			{
				return new T[0];
			}
			JSONNode jsonNode = JSON.Parse(json);
			List<T> list = new List<T>();
			for (int i = 0; i < jsonNode.Count; i++)
			{
				list.Add(JsonUtility.FromJson<T>(jsonNode[i].ToString()));
			}
			return list.ToArray();
		}
	}
}
