using System;

/// <summary>
/// One result row of the statistics screen; a day's rows sort by time.
/// </summary>
public class StatItem : IComparable<StatItem>
{
    public DateTime dateTime;
    public GameType gameType;
    public string theme;
    public Capacity capacity;
    public float speed;
    public int correctAnswers;
    public int incorrectAnswers;
    public int calculateId;
    public bool isCorrect;

    public int CompareTo(StatItem other)
    {
        return dateTime.CompareTo(other.dateTime);
    }
}
