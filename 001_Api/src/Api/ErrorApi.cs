/*
 * Posts an error id and its text to the error-save endpoint with no callback, so only the shared
 * request pipeline handles the reply.
 */
using System.Collections.Generic;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Saves;
using UnityEngine.Networking;
using Utils;

namespace Api
{
    class ErrorApi
    {
        const string SavePath = "panel/error/save";
        
        public static void Save(string id_error, string text_error)
        {
            var path = SavePath;
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("id_error", id_error);
            dictionary.Add("text_error", text_error);
            ApiHelper.Post<string>(path, dictionary, null);
        }
    }
}
