/*
 * Serializable statistics row whose fields array starts with eight null slots.
 */
using System;

[Serializable]
public class StatData
{
	public string[] fields;

	public StatData()
	{
		fields=new string[8];
	}
}
