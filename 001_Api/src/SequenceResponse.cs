/*
 * Serializable sequence reply holding the sequence parts and a start time string.
 */
using System;

[Serializable]
public class SequenceResponse
{
	public string[] sequence;
	public string start_time=string.Empty;
}
