/*
 * Homework list whose InitJson gives each item its raw element of json["results"] by index, so
 * ApiHelper must have set json first.
 */
using System.Collections.Generic;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Api
{
    public class HomeworkList : ApiJson
    {
        public List<Homework> results;

        internal void InitJson()
        {
            for (int x = 0; x < results.Count; x++)
            {
                results[x]._json = json["results"][x];
            }
        }
    }
}
