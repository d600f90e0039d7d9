/*
 * Serializable entry in an automatic homework map: set id, brief index and a min/max range.
 */
using System;

[Serializable]
public class AutoHomeworkMapItem
{
    public string set_id;
    public int brief_index;
    public int min;
    public int max;
}
