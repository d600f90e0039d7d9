/*
 * Serializable manual homework entry adding id, date, repeat and game counts to the shared
 * homework fields.
 */
using System;

[Serializable]
public class ManualHomeworkResponse : HomeworkResponse
{
    public string id = string.Empty;
    public string date = string.Empty;
    public int repeat;
    public int game_count;
    public int am;
    public GameType gameType;
    public bool oneString;
}
