/*
 * Abstract serializable base holding the homework parameters shared by the manual and automatic
 * homework replies.
 */
using System;

[Serializable]
public abstract class HomeworkResponse
{
	public int[] topic;
	public int calculate;
	public int digits;
	public float speed;
	public int actions;
	public float game_time;
	public float show_time;
	public int blocked;
	public string optype=string.Empty;
	public string opnum=string.Empty;
}
