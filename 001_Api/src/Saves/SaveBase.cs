/*
 * Base for save objects that serialize themselves to JSON at a file path, optionally encrypting
 * the text through SaveManager. SetPath must be called before Save or Reset, because the path and
 * the encryption flag are not filled by JSON loading. Reset deletes the file and restores defaults
 * through the SetDefaults override.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Saves
{
    public class SaveBase
    {
        public string name;
        public string saveDate;
        protected string _path;
        /// <summary>
        /// Private and protected fields are not written by Newtonsoft's default serialization, so
        /// the path and this flag come only from SetPath.
        /// </summary>
        bool _isEncrypt;
        public virtual void SetDefaults(){}

        public virtual void SetPath(string name, string path, bool isEncrypt)
        {
            this.name = name;
            _path = path;
            this._isEncrypt = isEncrypt;
        }

        public virtual void Reset()
        {
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }

            SetDefaults();
        }

        [JsonIgnore]
        public DateTime SaveDate
        {
            get
            {
                // Parses the invariant-culture stamp that Save writes; when it is missing or
                // unparsable, 1 January 1999 is returned instead.
                if (DateTime.TryParse(saveDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                {
                    return result;
                }
                return new DateTime(1999, 1, 1);
            }
        }

        public void Save()
        {
            // The stamp is taken in UTC and formatted with the invariant culture so SaveDate can
            // parse it on any device.
            saveDate = DateTime.Now.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
            UpdateSettings();
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            string encrypted = string.Empty;
            if (_isEncrypt)
            {
                encrypted = SaveManager.Encrypt(json);
            }
            // The encrypted text replaces the JSON only when encryption is on; otherwise the file
            // holds readable indented JSON.
            File.WriteAllText(_path, _isEncrypt ? encrypted : json);
            Debug.Log($"Game saved: {_path}");
        }

        public  void UpdateSettings()
        {
        }
    }
}
