/*
 * Serializable olympiad statistics holding the student rows and the last day's leader.
 */
using System;

[Serializable]
public class OlympicStatisticsRequest
{
	public OlympicRowData[] students;
	public OlympicRowData leader_last_day;
}
