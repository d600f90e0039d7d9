/*
 * One signed step stored as text like "+5" or "-3", with a time that GetSeconds reads as
 * milliseconds.
 */
namespace Api.Types
{
    public class Operation
    {
        public string operation;
        public float time;
        
        public Operation()
        {
        }

        public Operation(int value, int time)
        {
            CreateFromInt(value, time);
        }
        public Operation(string value)
        {
            // Time is set to 0 for steps built from text.
            CreateFromInt(int.Parse(value), 0);
        }

        private void CreateFromInt(int value, int t)
        {
            // Non-negative values get an explicit plus, so 0 becomes "+0".
            operation = value >=0 ? "+"+value : value.ToString();
            time = t;
        }

        /// <summary>
        /// For example, 1500 gives 1.5.
        /// </summary>
        public float GetSeconds()
        {
            return time / 1000f;
        }

        public int GetNumber()
        {
            // Any "-" makes the result negative after all minus signs are removed. "0+5" would not
            // parse here.
            if (operation.Contains("-"))
            {
                return -int.Parse(operation.Replace("-", ""));
            }
             
            return int.Parse(operation.Replace("+", ""));
        }
    }
}
