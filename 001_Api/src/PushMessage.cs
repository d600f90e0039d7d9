/*
 * Serializable push message carrying a single text that defaults to empty.
 */
using System;

[Serializable]
public class PushMessage
{
	public string text = string.Empty;
}
