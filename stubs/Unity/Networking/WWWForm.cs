// Stand-in for the Unity engine: WWWForm, a form whose data is the url-encoded body of a POST.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var pair in fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(System.Net.WebUtility.UrlEncode(pair.Key));
                    sb.Append('=');
                    sb.Append(System.Net.WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
