/*
 * Creates, migrates and removes save files under Unity's persistent data path. CreateSave builds
 * the file path from a name plus ".bin" or ".sav", moves data over from a file with an older name,
 * then reads, decrypts and deserializes the current file. If any of these steps fails, it falls
 * back to a default object. InitSaveFile keeps currentSave matched to the current user, and
 * RemoveSaveAndCache wipes every save file together with the asset bundle cache.
 */
using System;
using System.IO;
using DG.Tweening;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace Saves
{
    static class SaveManager
    {
        public static SaveFile currentSave;
        static bool _isEncrypt;
        static string _path;

        /// <summary>
        /// Falls back to the session's default token when no session exists.
        /// </summary>
        public static string UserName => Session.I == null ? Session.DEFAULT_TOKEN : Session.I.UserKey;
        /// <summary>
        /// Uses the user id only on the new API with a live session; otherwise the name matches
        /// UserName.
        /// </summary>
        public static string SaveName => !(Session.IsOldApi || Session.I == null) ? Session.I.UserId : UserName;

        [NotNull]
        public static T CreateSave<T>(string name, string oldName, bool encrypt, string jsonData = "") where T : SaveBase, new()
        {
            // These static fields are overwritten by every CreateSave call, so they describe only
            // the most recent save.
            _isEncrypt = encrypt;
            string format = encrypt ? ".bin" : ".sav";
            
            _path = Path.Combine(Application.persistentDataPath, name + format);
            
            try
            {
                string oldPath = Path.Combine(Application.persistentDataPath, oldName + format);
                // Migration runs only when the old name maps to a different existing file; its
                // content then takes priority over the current file.
                if (!string.IsNullOrEmpty(oldPath) && oldPath != _path && File.Exists(oldPath))
                {
                    jsonData = File.ReadAllText(oldPath);
                    if (_isEncrypt)
                    {
                        jsonData = Decrypt(jsonData);
                    }
                   
                    // An old file that cannot be decrypted is kept.
                    if (!string.IsNullOrEmpty(jsonData))
                        File.Delete(oldPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.Message}: {oldName}");
            }

            T save = new T();
            save.SetPath(name, _path, _isEncrypt);
            save.SetDefaults();
            bool hasJson = !string.IsNullOrEmpty(jsonData);
            // JSON passed in or migrated is taken as plain text, while only text read from the
            // current file is decrypted.
            if (hasJson || File.Exists(_path))
            {
                string text = hasJson ? jsonData :  File.ReadAllText(_path);
                if (_isEncrypt && !hasJson)
                {
                    text = Decrypt(text);
                    if (string.IsNullOrEmpty(text))
                    {
                        // A current file that cannot be decrypted leaves the caller with a default
                        // object; the file itself stays on disk.
                        return save;
                    }
                }

                try
                {
                    T saveData = JsonConvert.DeserializeObject<T>(text);
                    // The deserialized object lacks the path and flag, so they are set again;
                    // without this, a later Save would have no path.
                    saveData.SetPath(name, _path, _isEncrypt);
                    return saveData;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            
            // Reached when there is no data, or after a deserialization error has been logged.
            return save;
        }

        /// <summary>
        /// Encrypts with DES, using the password from SecurePlayerPrefs; SaveBase.Save calls this.
        /// </summary>
        public static string Encrypt(string text)
        {
            DESEncryption encryption = new DESEncryption();
            return encryption.Encrypt(text, new string(SecurePlayerPrefs.GetPass()));
        }
        
        /// <summary>
        /// Returns an empty string on failure, which callers take to mean "no usable data".
        /// </summary>
        private static string Decrypt(string text)
        {
            DESEncryption encryption = new DESEncryption();
            if (encryption.TryDecrypt(text, new string(SecurePlayerPrefs.GetPass()), out string result))
            {
                return result;
            }
            return string.Empty;
        }

        public static bool InitSaveFile()
        {
            // Reloads only when there is no save yet or the user's save name has changed, and
            // returns true when it created one.
            if (currentSave == null || currentSave.name != SaveName)
            {
                // UserName is passed as the old name, so a file under the user key moves to the
                // user id name; encryption is off when TestHelper.TestSaves is set.
                currentSave = SaveManager.CreateSave<SaveFile>(SaveName, UserName, !TestHelper.TestSaves);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes every .bin and .sav file in the folder, not only the current user's, then
        /// unloads all asset bundles and clears the download cache, warning if clearing fails.
        /// </summary>
        public static void RemoveSaveAndCache()
        {
            foreach (var path in Directory.GetFiles(Application.persistentDataPath))
            {
                if (path.EndsWith(".bin") || path.EndsWith(".sav"))
                {
                    File.Delete(path);
                    Debug.Log($"Deleted save file: {path}");
                }
            }

            AssetBundle.UnloadAllAssetBundles(true);
            if (!Caching.ClearCache())
                LogHelper.ReportWarning("Unable to clear asset bundles cache");
        }
    }
}
