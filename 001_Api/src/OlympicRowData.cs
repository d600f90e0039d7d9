/*
 * Serializable olympiad leaderboard row: position, user, level id, correct answers and average
 * time.
 */
using System;

[Serializable]
public class OlympicRowData
{
	public int position;
	public OlympicUser user;
	public string level_id=string.Empty;
	public string answer_correct=string.Empty;
	public string answer_avg_time=string.Empty;
}
