/*
 * Serializable school settings reply with topic and digits stored as strings.
 */
using System;

[Serializable]
public class SchoolSettingsResponse
{
    public string topic;
    public string digits;
}
