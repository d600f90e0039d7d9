/*
 * Serializable sequence request: topic, digits, count, game type, random flag and operation
 * strings.
 */
using System;

[Serializable]
public class SequenceRequest
{
	public Topic topic;
	public int digits;
	public int count;
	public GameType type;
	public bool random;
	public string optype=string.Empty;
	public string opnum=string.Empty;
}
