/*
 * Sends the login, profile-selection and session-resume requests through ApiHelper.Post. Login
 * encodes the password's UTF-8 bytes as Base64 and sends them with the app version and one of two
 * app names, picked by whether the product name contains AR. The profiles come from the payload's
 * multiprofile field. ApiHelper.ReloadToken calls Resume with the stored refresh_token, which
 * reads the whole payload as a TransactionKey whose token becomes the new key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Api.Types;

namespace Api
{
    static class AuthApi
    {
        const string LoginPath = "panel/auth/login";
        
        const string ProfileSelectionPath = "panel/auth/profile-selection";

        const string ResumePath = "panel/auth/resume";

        public static void Login(string email, string password, Action<List<Profile>> callback)
        {
            var passwordHash = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
            string app_name = UnityEngine.Application.productName.Contains("AR") ? "soroboom_ar" : "soroboom";
            var version = UnityEngine.Application.version;
            var method = LoginPath;
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("email", email);
            dictionary.Add("passwordHash", passwordHash);
            dictionary.Add("version", version);
            dictionary.Add("app_name", app_name);
            ApiHelper.Post<List<Profile>>(method, dictionary, callback, "multiprofile");
        }

        public static void ProfileSelection(int id, string transactionKey, Action<Profile> callback)
        {
            var path = ProfileSelectionPath;
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("id", id.ToString());
            dictionary.Add("transactionKey", transactionKey);
            ApiHelper.Post<Profile>(path, dictionary, callback);
        }

        public static void Resume(string refresh_token, Action<TransactionKey> callback)
        {
            var path = ResumePath;
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("refresh_token", refresh_token);
            // With an empty path, the whole payload is the result.
            ApiHelper.Post<TransactionKey>(path, dictionary, callback, "");
        }
    }
    /// <summary>
    /// Reply shape that adds a token to the inherited error field.
    /// </summary>
    [Serializable]
    public class ProfileSelectResponse : ApiError
    {
        public string token = string.Empty;
    }
}
