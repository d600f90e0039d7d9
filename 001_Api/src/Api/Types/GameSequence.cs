/*
 * One generated exercise: a list of signed steps, or two factors for multiplication. It is built
 * from either a "AxB" string or an int array with one shared time. It can give its correct answer,
 * its factors, the total time, and a display line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Api.Types
{
    public class GameSequence
    {
        public string topic;
        public Operation[] operations;
        /// <summary>
        /// Only the "AxB" constructor sets Mult. Every other instance keeps Ded.
        /// </summary>
        public GameType gameType = GameType.Ded;
        
        public string multValue;

        /// <summary>
        /// Times are summed and divided by 1000, e.g. 800 and 1200 give 2.0.
        /// </summary>
        public float TotalTime =>  operations.Sum(operation => operation.time)/1000; 

        public GameSequence(string mult)
        {
            gameType = GameType.Mult;
            multValue = mult;
            var list = new List<Operation>();
            // "12x3" gives the operations "+12" and "+3". A part that is not an integer makes
            // Operation throw.
            foreach (var n in mult.Split('x'))
            {
                list.Add(new Operation(n));  
            }

            operations = list.ToArray();
        }

        /// <summary>
        /// Leaves operations null, so the members that read it need it set first.
        /// </summary>
        public GameSequence(){}
        
        public GameSequence([CanBeNull] int[] seq, int time)
        {
            var list = new List<Operation>();
            // A null array gives an empty sequence, not an error.
            if (seq != null)
            {
                foreach (var o in seq)
                {
                    list.Add(new Operation(o, time));
                }
            }
            
            operations = list.ToArray();
        }

        public int GetResult()
        {
            // Mult multiplies all factors, and Aggregate without a seed throws on an empty array.
            // Other types sum the steps, so an empty array gives 0.
            return gameType == GameType.Mult
                ? operations.Select(operation => operation.GetNumber()).Aggregate((product, number) => product * number)
                : operations.Sum(operation => operation.GetNumber());       
        }
        
        public int GetMultNumber()
        {
            var multOne = operations.FirstOrDefault();
         
            if (multOne != null)
            {
                return multOne.GetNumber();
            }

            return 0;
        }

        public int GetMultTwoNumber()
        {
            // A second factor exists only when there are at least two operations. Otherwise the
            // result is 0.
            if (operations.Length > 1)
            {
                return operations[1].GetNumber();
            }
            return 0;
        }

        public string GetLine()
        {
            if (gameType == GameType.Mult)
            {
                // Mult shows the original "AxB" text, or "" when it was never set.
                return multValue ?? "";
            }
            
            var totalString = "";
            for (var i = 0; i < operations.Length; i++)
            {
                var n = operations[i].GetNumber();
                // Each number gets an explicit sign, so 5 and -3 give "+5 -3" after Trim removes
                // the leading space.
                totalString += " "+ (n >= 0 ? "+" : "-")+String.Format("{0}",Math.Abs(n));
            }

            return totalString.Trim();
        }
    }
}
