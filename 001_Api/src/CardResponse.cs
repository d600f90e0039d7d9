using System;

/// <summary>
/// AR card. The old API is read by JsonUtility into the public fields; the new API is read by
/// Json.NET, whose names Id, Icons and Puzzles are properties over the same fields.
/// </summary>
[Serializable]
public class CardResponse
{
    public string _id;
    public string icons;
    public int[] puzzles;
    public int ARCode;
    public bool Issued;
    public string issued_teacher;
    public string Bundle;
    public int version;

    /// <summary>
    /// Set locally when the card is among the open ones of the statistics.
    /// </summary>
    public bool isOpen;

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string Icons
    {
        get => icons;
        set => icons = value;
    }

    public int[] Puzzles
    {
        get => puzzles;
        set => puzzles = value;
    }
}
