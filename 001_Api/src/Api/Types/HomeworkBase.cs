/*
 * Shared homework fields with helpers that read them. The string game_type is parsed into
 * GameType, width is clamped and mapped to a Capacity, and date is parsed. Current and older
 * GameType names are translated in both directions.
 */
using System;

namespace Api.Types
{
    public class HomeworkBase
    {
        public string date;
        public string game_type;
        public string game_topic;
        public int width;
        public bool inline;
        public bool eabacus;
        public bool symmetric;
        public bool rounding;
        public int @base;

        public GameType HomeworkType
        {
            get
            {
                // Parsing ignores case. A null or unknown name falls back to Ded.
                if (Enum.TryParse(game_type, true, out GameType type))
                    return type;
                return GameType.Ded;
            }
        }
        
        public int Width
        {
            // A width of 0 is treated as 1.
            get => width == 0 ? 1 : width;
        }

        public GameType GetOldHomeworkType()
        {
            // Ded, Flash, FlashMinus and Mult get their older names. Other types are returned
            // unchanged.
            switch (HomeworkType)
            {
                case GameType.Ded:
                    return GameType.PlusMinus;
                case GameType.Flash:
                    return GameType.Plus;
                case GameType.FlashMinus:
                    return GameType.Minus;
                case GameType.Mult:
                    return GameType.Multiply;
            }

            return HomeworkType;
        }
        public DateTime GetDate()
        {
            // Throws on a null or unparsable date. GetDayOnly falls back to today instead and
            // drops the time.
            return DateTime.Parse(date);
        }
        
        public DateTime GetDayOnly()
        {
            if (!DateTime.TryParse(date, out DateTime dt))
                dt = DateTime.Today;
            return new DateTime(dt.Year, dt.Month, dt.Day);
        }

        public Capacity GetCapacity()
        {
            // For example, Width 3 casts to (Capacity)3 and 7 gives Capacity.One. A negative width
            // also passes this test and is cast.
            if (Width <= 5)
                return ((Capacity) Width);
            return Capacity.One;
        }
    }
}
