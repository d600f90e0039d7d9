/*
 * Serializable automatic-homework schedule holding map items, timing values, a blocked flag and a
 * cycles_done string whose total count AllCyclesCount parses out.
 */
using System;
[Serializable]
public class AutoHomeworkMap
{
    /// <summary>
    /// Reads the part after the first slash, so "3/10" gives 10; a null string, a string with no
    /// slash, or a non-number after the slash gives 0.
    /// </summary>
    public int AllCyclesCount
    {
        get
        {
            if (cycles_done == null)
            {
                return 0;
            }
            string[] parts = cycles_done.Split('/');
            int countAll;
            if (parts.Length > 1 && int.TryParse(parts[1], out countAll))
            {
                return countAll;
            }
            return 0;
        }
    }
    public AutoHomeworkMapItem[] map;
    public int time_remainder;
    public int game_duration;
    public string cycles_done;
    public int blocked;
}
