/*
 * Serializable olympiad user holding a name and a current-user flag.
 */
using System;

[Serializable]
public class OlympicUser
{
	public bool current_user;
	public string name=string.Empty;
}
