/*
 * Serializable feedback payload holding project, message and user name, each defaulting to empty.
 */
using System;

[Serializable]
public class Feedback
{
	public string project=string.Empty;
	public string message=string.Empty;
	public string user_name=string.Empty;
}
