/*
 * Builds a JSON list in which each step also carries the total reached before it.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Api.Types
{
    class CommitOperations
    {
        public Operation[] operations;
        
        public CommitOperations(Operation[] value)
        {
            // The operations are copied so the caller's objects keep their original strings.
            operations = value.Select(x=>
                    new Operation { operation = x.operation, time = x.time}
                    ).ToArray();
            
            var runningSum = 0;
            for (var i = 0; i < operations.Length; i++)
            {
                var operation = operations[i];
                // The number must be read before the rewrite. After it, a string like "5-3" would
                // parse as -53.
                var number = operation.GetNumber();
                // This is int + string, so it concatenates. Steps "+5" and "-3" become "0+5" and
                // "5-3".
                operation.operation = runningSum + operation.operation;
                runningSum += number;
            }
        }
        
        public string GetJson()
        {
            return JsonConvert.SerializeObject(operations);
        }
    }
}
