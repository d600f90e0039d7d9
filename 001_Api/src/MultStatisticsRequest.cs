/*
 * Serializable multiplication statistics payload: token, task id, timings, factor, digits and
 * abacus value.
 */
using System;

[Serializable]
public class MultStatisticsRequest
{

	public string token=string.Empty;
	public string task_id=string.Empty;
	public float time;
	public float show_time;
	public int factor;
	public int digits;
	public int abacus;
}
