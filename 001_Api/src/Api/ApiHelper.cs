/*
 * Sends HTTP requests to the server and turns the JSON replies into typed objects. Post, Get and
 * GetAndJson build the request, make sure InitApi has created a persistent host object that runs
 * the coroutines, and pass control to SendRequestType or SendRequestTypeAndJson. Those run
 * SendRequest, which retries failed attempts, reacts to known server error strings and passes the
 * raw text to ProcessResponse. ProcessResponse reads the top-level payload object, stores any
 * transactionKey, token or refresh_token in static fields, and converts the field named by path
 * into T. Each later request sends the stored transactionKey in its authorization header, and
 * ReloadToken renews it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Api.Types;
using Assets.Scripts.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Debug = UnityEngine.Debug;

namespace Api
{
    public static class ApiHelper
    {
        /// <summary>
        /// Seconds allowed per request; it also sets the length of the retry pause and the offline
        /// panel countdown.
        /// </summary>
        public static int timeout = 10;

        /// <summary>
        /// SendRequest loops while the attempt index is at most this value, so 3 allows four
        /// attempts, with indexes 0 to 3.
        /// </summary>
        public static float repeatCount = 3;

        public static string OldServerUrl = "https://api-dev.abacus-app.example/";

        public static string serverUrl = "https://api.abacus-app.example/";
        
        /// <summary>
        /// Chosen by Session.IsNewApi; Post, Get and GetAndJson build their URLs from serverUrl
        /// instead.
        /// </summary>
        public static string universalUrl => Session.IsNewApi ? serverUrl : OldServerUrl;

        /// <summary>
        /// Sent as the authorization header value; it is replaced whenever a response payload
        /// carries transactionKey, and again after ReloadToken.
        /// </summary>
        public static string transactionKey = default;
        /// <summary>
        /// Copy of the last key taken from a response; only ReloadToken's log comparison reads it.
        /// </summary>
        private static string authTransactionKey = default;
        public static string token = default;

        /// <summary>
        /// Host component created by InitApi; every coroutine started here runs on it, so it must
        /// exist before use.
        /// </summary>
        private static MonoBehaviour _apiObject;
        /// <summary>
        /// Taken from the last payload that carried one, and sent by ReloadToken to renew the key.
        /// </summary>
        private static string refresh_token = default;

        /// <summary>
        /// Обработка запроса к API, будет вызывать с повторением, пока не получит ответ или исчерпает свои попытки
        /// Если найдет в ответе ошибку, вернет null
        /// </summary>
        /// <param name="url">Полный путь</param>
        /// <param name="form">формаметры запроса</param>
        /// <param name="callback">Что будет после ответа</param>
        /// <param name="method">Тип запроса. POST or GET</param>
        /// <param name="needAuthorizationHeader">
        /// Нужен ли заголовок аттентификации для API.
        /// Нужен всегда кроме тех запросов, когда мы желаем не использовать Session.Token - то есть, когда использовать transactionKey или нечем
        /// </param>
        /// <returns></returns>
        public static IEnumerator SendRequest(string url, WWWForm form, Action<string> callback, HttpMethods method = HttpMethods.POST, bool needAuthorizationHeader = true, bool offlineCheck = true)
        {
            // Advanced only at the end of the loop, so an early break leaves it at or below
            // repeatCount; the final callback check relies on that.
            int repeatIndex = default; 
            bool error = default;
            string responseString = default;
            
            while (repeatIndex <= repeatCount)
            {
                byte[] body = default;
                UnityWebRequest unityWebRequest = default;
                switch (method)
                {
                    case HttpMethods.POST:
                        // POST reads form.data, so it needs a non-null form; the GET branch never
                        // touches form.
                        body = form.data;
                        unityWebRequest = UnityWebRequest.Post(url, form);
                        if (body.Length > 0)
                        {
                            // A non-empty form's encoded bytes are attached again through a raw
                            // upload handler.
                            unityWebRequest.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/json" };
                        }
                        unityWebRequest.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                        break;
                    case HttpMethods.GET:
                        unityWebRequest = UnityWebRequest.Get(url);
                        break;
                }
                if (needAuthorizationHeader)
                {
                    // Reads the static transactionKey on each attempt, so a key renewed during the
                    // loop is sent on the retry.
                    unityWebRequest.SetRequestHeader("authorization", "Basic " + transactionKey);
                }
                unityWebRequest.timeout = timeout;
                
                // Send start time; GetWaitSeconds subtracts the elapsed time so that a failed
                // attempt plus its pause lasts about timeout seconds.
                DateTimeOffset timer = DateTime.Now;
                
                yield return unityWebRequest.SendWebRequest();
                
                // HTTP status errors and network failures both count as failure; any other reply
                // ends the loop as success.
                error = unityWebRequest.isHttpError || unityWebRequest.isNetworkError;
                
                responseString = unityWebRequest.downloadHandler?.text;
                
                LogHelper.ProcessResponse(unityWebRequest);

                bool checkAuthorization = false;
                if (error == false)
                {
                    // A success that follows a failed attempt hides the offline panel that failure
                    // showed.
                    if (Singleton<UIPrimeController>.I != null && offlineCheck && repeatIndex > 0) 
                        Singleton<UIPrimeController>.I.GoOfflinePanel(false);
                    // On success the text is kept, and the callback runs once after the loop.
                    unityWebRequest.Dispose();
                    break;
                }

                PayloadBase payload = null;
                try
                {
                    // Error bodies are read as PayloadBase to find the server's error string; a
                    // missing or non-JSON body throws, is logged, and leaves payload null.
                    payload = JsonConvert.DeserializeObject<PayloadBase>(responseString);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // Setting checkAuthorization stops the retries; setting error to false makes the
                // code after the loop pass responseString to the callback.
                switch (payload?.error)
                {
                    // Outdated client: logs out and shows a confirm panel whose button, on Android
                    // or iPhone, calls GameHelper.OpenMarket and quits. The error body then
                    // reaches the callback.
                    case "Your version is out of date":
                        checkAuthorization = true;
                        error = false;
                        Singleton<UIPrimeController>.I.needConfirmPanel = true;
                        Singleton<Session>.I.LogOut();
                        var mobile = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
                        var text = mobile ? Session.GetLanguageString("UpdateButton") : Session.GetLanguageString("OkText");
                        Singleton<UIPrimeController>.I.GoConfirmPanel(() =>
                        {
                            if (mobile)
                            {
                                GameHelper.OpenMarket();
                                Singleton<Session>.I.Quit();
                            }
                        }, null, Session.GetLanguageString("UpdateText"), text);
                        break;
                    // Bad credentials: the callback gets null and the loop stops with no further
                    // call.
                    case "Wrong password":
                    case "Wrong email":
                        checkAuthorization = true;
                        callback?.Invoke(null);
                        break;
                    // Sets HomeworkApi.noTutorial before passing null to the callback.
                    case "There is no tutorial attached to this topic":
                        HomeworkApi.noTutorial = true;
                        checkAuthorization = true;
                        callback?.Invoke(null);
                        break;
                    // Sets HomeworkApi.CompletedAllHomework and stops; error stays true and the
                    // index stays in range, so the callback is not invoked on this path.
                    case "Completed 2 days homework":
                        HomeworkApi.CompletedAllHomework = true;
                        checkAuthorization = true;
                        break;
                    // Session no longer valid: logs out and asks the user to sign in again, with
                    // its own message when the token was changed. The error body then reaches the
                    // callback.
                    case "refresh_token is required":
                    case "Token recovery is not subject to":
                    case "Not find user":
                    case "Token has been changed":
                        error = false;
                        Singleton<UIPrimeController>.I.needConfirmPanel = true;
                        Singleton<Session>.I.LogOut();
                        if (payload?.error == "Token has been changed")
                            Singleton<UIPrimeController>.I.GoConfirmPanel(() => { Singleton<UIPrimeController>.I.needConfirmPanel = false; }, null, Session.GetLanguageString("TokenChanged"), Session.GetLanguageString("OkText"));
                        else
                            Singleton<UIPrimeController>.I.GoConfirmPanel(() => { Singleton<UIPrimeController>.I.needConfirmPanel = false; }, null, Session.GetLanguageString("NeedLogin"), Session.GetLanguageString("AuthorizationEnterButtonText"));
                        checkAuthorization = true;
                        break;
                    // Waits for ReloadToken, adds the renewed key to the form and goes on to the
                    // next attempt, which also sends it in the header; no offline pause follows.
                    // If this was the last attempt, the loop ends with error false and the
                    // callback receives this error body.
                    case "Token is outdated":
                        error = false;
                        yield return _apiObject.StartCoroutine(ReloadToken());
                        form?.AddField("transactionKey", transactionKey);
                        break;
                    default:
                        // Any other server error string ends the loop and passes null to the
                        // callback.
                        if (payload != null)
                        {
                            checkAuthorization = true;
                            callback?.Invoke(null);
                        }
                        // HTTP errors from anything other than the authorization endpoint are
                        // reported through LogHelper.
                        if (unityWebRequest.isHttpError && !url.Contains("api/authorization"))
                        {
                            LogHelper.SendUserReportToSoroban("Error on server", "ServerBug", unityWebRequest);
                        }
                        break;
                }

                // An error id from the server makes the client upload its current logs under that
                // id.
                if (!string.IsNullOrEmpty(payload?.id_error))
                {
                    LogHelper.SendCurrentLogsToSoroban(payload.id_error);
                }

                // An authorization call with an HTTP error and no readable JSON body also stops
                // with null instead of retrying.
                if (payload == null && unityWebRequest.isHttpError && url.Contains("api/authorization"))
                {
                    checkAuthorization = true;
                    callback?.Invoke(null);
                }

                payload = null;
                // Disposed before the break or the retry.
                unityWebRequest.Dispose();
                if (checkAuthorization)
                {
                    break;
                }

                if (error)
                {
                    // Network failure or unreadable error body: the offline panel is shown, with
                    // its exit button on the last attempt.
                    if(Singleton<UIPrimeController>.I) Singleton<UIPrimeController>.I.GoOfflinePanel(true);
                    if (repeatIndex >= repeatCount) Singleton<UIPrimeController>.I?.offlinePanel.ShowExitButton();
                    Singleton<UIPrimeController>.I?.offlinePanel.StartTimer(timeout);
                    // Pads the attempt to timeout seconds: with timeout 10 and a reply after 3 s,
                    // it waits 7 s.
                    yield return new WaitForSeconds(GetWaitSeconds(timer));
                }

                repeatIndex++;
            }

            // Callback paths that break out early already got null; when the attempts are used up,
            // the callback gets an empty reply, as the callers read no answer.
            if(error == false)callback?.Invoke(responseString);
            else if (repeatIndex > repeatCount) callback?.Invoke(string.Empty);
        }

        /// <summary>
        /// Запрос с преобразованием ответа по типу
        /// </summary>
        /// <param name="url">url запроса</param>
        /// <param name="form">Тело запроса</param>
        /// <param name="callback">Что будет после ответа</param>
        /// <param name="path">Полный путь к данным в ответе в сервере, если null то считает, что все тело - это наш тип</param>
        /// <param name="method">POST , либо GET</param>
        /// <param name="needAuthorizationHeader">Нужен для работы ли заголовок аттентификации</param>
        /// <typeparam name="T">Тип, в которой будем парсить тело в случае успеха</typeparam>
        public static IEnumerator SendRequestType<T>(string url, WWWForm form, Action<T> callback, string path = "results", HttpMethods method = HttpMethods.POST, bool needAuthorizationHeader = true) where T : class
        {
            // The host must exist before StartCoroutine; the raw text goes through
            // ProcessResponse, which turns empty text into default(T).
            InitApi();
            yield return _apiObject.StartCoroutine(SendRequest(url, form, (s) =>
            {
                ProcessResponse(url, s, callback, path);
            }, method, needAuthorizationHeader));
        }
        
        /// <summary>
        /// Запрос с преобразованием ответа по типу, который имплементит ApiJson
        /// </summary>
        /// <param name="url">url запроса</param>
        /// <param name="form">Тело запроса</param>
        /// <param name="callback">Что будет после ответа</param>
        /// <param name="path">Полный путь к данным в ответе в сервере, если null то считает, что все тело - это наш тип</param>
        /// <param name="method">POST , либо GET</param>
        /// <param name="needAuthorizationHeader">Нужен для работы ли заголовок аттентификации</param>
        /// <typeparam name="T">Тип, в которой будем парсить тело в случае успеха</typeparam>
        public static IEnumerator SendRequestTypeAndJson<T>(string url, WWWForm form, Action<T> callback, string path = "results", HttpMethods method = HttpMethods.POST, bool needAuthorizationHeader = true)
            where T : ApiJson
        {
            InitApi();
            // Filled by the text callback before ProcessResponse runs, so jsonCallback reads the
            // same parsed reply.
            JObject jObject = default;
            // Attaches the raw JSON behind the result to result.json: payload[path] when path is
            // set, or else the whole payload, so callers can read fields their type does not
            // declare.
            Action<T> jsonCallback = result =>
            {
                if (result != null && jObject != null && jObject.ContainsKey("payload"))
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        result.json = jObject["payload"][path] != null ? jObject["payload"][path] : null;
                    }
                    else
                    {
                        result.json = jObject["payload"];
                    }
                }

                callback?.Invoke(result);
            };
            Action<string> responseCallback = text =>
            {
                // Empty text, from a failed or exhausted request, leaves jObject null, and the
                // result then gets no json.
                jObject = !string.IsNullOrEmpty(text) ? JObject.Parse(text) : null;
                ProcessResponse(url, text, jsonCallback, path);
            };
            yield return _apiObject.StartCoroutine(SendRequest(url, form, responseCallback, method, needAuthorizationHeader));
        }

        /// <summary>
        /// Marks each deserialization error handled, so parsing continues with the failing member
        /// left unset, and logs the message.
        /// </summary>
        private static void JsonErrorHandle(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            e.ErrorContext.Handled = true;
            Debug.LogError(e.ErrorContext.Error.Message);
        }

        /// <summary>
        /// The part of timeout left since timer, clamped to 0..timeout; a reply after 12.5 s with
        /// timeout 10 gives 0.
        /// </summary>
        public static float GetWaitSeconds(DateTimeOffset timer)
        {
            TimeSpan responseSpan = DateTime.Now - timer;
            double responseTime = responseSpan.TotalSeconds;
            return Mathf.Clamp(timeout - (float)responseTime, 0, timeout);
        }

        /// <summary>
        /// Обертка для DTO
        /// </summary>
        /// <param name="method">Метод</param>
        /// <param name="params">Параметры</param>
        /// <param name="callback">Коллбак</param>
        /// <typeparam name="T">Ожидаемый тип в ответе сервера</typeparam>
        public static void Post<T>(string method, Dictionary<string, string> @params, Action<T> callback, string path = "results", bool needAuthorizationHeader = true) where T : class
        {
            var form = new WWWForm();
            if (@params != null)
            {
                foreach (var o in @params)
                {
                    if (o.Value != null)
                    {
                        form.AddField(o.Key, o.Value);
                    }
                    else
                    {
                        Debug.LogWarning(o.Key + " is null!!!.");
                    }
                }   
            }
            InitApi();
            _apiObject.StartCoroutine(SendRequestType(serverUrl + method, form, callback, path, needAuthorizationHeader: needAuthorizationHeader));
        }

        /// <summary>
        /// Creates the host once, on a GameObject kept across scene loads, so a scene change does
        /// not cut off running requests.
        /// </summary>
        static void InitApi()
        {
            if (_apiObject == null)
            {
                ExDebug.Log("Old api: " + OldServerUrl +"\nNew api: " + serverUrl);
                GameObject gameObject = new GameObject("ApiHelper");
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                _apiObject = gameObject.AddComponent<ApiHandler>();
            }
        }

        /// <summary>
        /// GET with no form; ProcessResponse extracts path from the payload.
        /// </summary>
        public static void Get<T>(string method, Action<T> callback, string path = "results") where T : class
        {
            InitApi();
            _apiObject.StartCoroutine(SendRequestType(serverUrl + method, null, callback, path, HttpMethods.GET));
        }
        
        /// <summary>
        /// Same as Get, but the result also carries its raw JSON in result.json.
        /// </summary>
        public static void GetAndJson<T>(string method, Action<T> callback, string path = "results") where T : ApiJson
        {
            InitApi();
            _apiObject.StartCoroutine(SendRequestTypeAndJson(serverUrl + method, null, callback, path, HttpMethods.GET));
        }

        /// <summary>
        /// Turns reply text into T. Empty text gives default; otherwise the top-level payload is
        /// read, its key fields are captured, and payload[path] is converted. Example: Login's path
        /// multiprofile reads payload.multiprofile as a list of profiles, while an empty path, as
        /// in Resume, converts the whole payload.
        /// </summary>
        static void ProcessResponse<T>(string method, string json, Action<T> callback, string path = "results", JObject jObject = null)
        {
            if (string.IsNullOrEmpty(json) && jObject == null)
            {
                callback?.Invoke(default);
                return;
            }
            // Sets the global Json.NET defaults, so this call and every later JsonConvert call
            // without its own settings use JsonErrorHandle and keep dates as strings.
            JsonConvert.DefaultSettings = DefaultSettings;
            jObject = jObject ?? JObject.Parse(json);
            if (jObject.ContainsKey("payload"))
            {

                var payload = jObject["payload"];

                // Any response that carries these fields updates the shared keys, whichever
                // request it answers.
                if (payload["transactionKey"] != null)
                {
                    transactionKey = payload["transactionKey"]?.ToString();
                    authTransactionKey = transactionKey;
                }
                if (payload["token"] != null)
                {
                    token = payload["token"]?.ToString();
                }
                if (payload["refresh_token"] != null)
                {
                    refresh_token = payload["refresh_token"]?.ToString();
                }
                
                if (payload[path] != null)
                {
                    // A string field is converted directly with Value<T>, so a T of string gets
                    // the text itself; objects and arrays are deserialized from their JSON.
                    T result = payload[path].Type == JTokenType.String ? 
                                    payload[path].Value<T>() :
                                    JsonConvert.DeserializeObject<T>(payload[path].ToString());
                    callback?.Invoke(result);
                }
                else
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        T result = JsonConvert.DeserializeObject<T>(payload.ToString());
                        callback?.Invoke(result);
                    }
                    else
                    {
                        // A path that is set but missing from the payload gives default.
                        callback?.Invoke(default);
                    }
                }
            }
            else
            {
                // Replies without a payload object give default.
                callback?.Invoke(default);
            }
        }

        private static JsonSerializerSettings DefaultSettings()
        {
            // DateParseHandling.None keeps date-like strings as strings instead of DateTime
            // values.
            return new JsonSerializerSettings
            {
                Error = JsonErrorHandle,
                DateParseHandling = DateParseHandling.None
            };
        }

        /// <summary>
        /// Runs on the host without calling InitApi, so an earlier request must already have
        /// created the host.
        /// </summary>
        public static void ForceReloadToken()
        {
            _apiObject.StartCoroutine(ReloadToken());
        }
        
        /// <summary>
        /// Renews the key from refresh_token, and guests skip it. It polls once a second until the
        /// Resume callback has run, then sets both Session.Token and transactionKey to the returned
        /// token.
        /// </summary>
        private static IEnumerator ReloadToken()
        {
            if (Singleton<Session>.I.IsGuest) yield break;
            var authDone = false;
            AuthApi.Resume(refresh_token, payloadBase =>
            {
                authDone = true;
                Singleton<Session>.I.Token = transactionKey = payloadBase.token;
                ExDebug.Log($"Resume: Compare = {authTransactionKey == transactionKey}");
            });

            while (!authDone)
            {
                yield return new WaitForSeconds (1.0f);
            }   
            yield return null;
        }

        /// <summary>
        /// Gives other code the host for its own coroutines, creating it if needed.
        /// </summary>
        public static MonoBehaviour GetHelper()
        {
            if (_apiObject == null)
                InitApi();
            return _apiObject;
        }
        
    }
}
