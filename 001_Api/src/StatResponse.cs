/*
 * Serializable statistics table whose headers array starts with eight null slots, plus its data
 * rows.
 */
using System;

[Serializable]
public class StatResponse
{
	public string[] headers;
	public StatData[] data;

	public StatResponse()
	{
		headers=new string[8];
	}
}
