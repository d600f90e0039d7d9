/*
 * Serializable per-game statistics payload: session token, task id, theme, game type and settings,
 * the correct and entered answers, and the played sequence as integers.
 */
using System;

[Serializable]
public class StatisticsRequest
{
    public string token=string.Empty;
    public string task_id=string.Empty;
	public Topic theme;
    public GameType gameType;
    public float speed;
    public int calculate;
    public int digits;
    public int result;
    public int correctAnswer;
    public int inputAnswer;
	public bool oneString;
	public int actions;
	public int[] seq;
	public string optype=string.Empty;
	public string opnum=string.Empty;

}
