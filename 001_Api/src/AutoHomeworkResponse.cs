/*
 * Serializable automatic homework reply adding game type, level and a card to the shared homework
 * fields.
 */
using System;

[Serializable]
public class AutoHomeworkResponse : HomeworkResponse
{
    public int game_type;
    public int game_level;
    public CardResponse card;
}
