/*
 * A per-user save that keeps the last homework's id, its elapsed timer and its results list, so an
 * unfinished homework can resume. SaveManager creates it through the parameterless constructor and
 * either JSON loading or SetDefaults.
 */
using System;
using System.Collections.Generic;
using Api.Types;
using JetBrains.Annotations;
using UnityEngine;

namespace Saves
{
    [Serializable]
    public class SaveFile : SaveBase
    {
        public int last_homework_id;
        public float last_homework_timer;
        public List<HomeworkResult> last_homework_result;
        
        [UsedImplicitly]
        public SaveFile() { }
        
        /// <summary>
        /// Defaults give an empty results list rather than null, so callers can add to it at once.
        /// </summary>
        public override void SetDefaults()
        {
            last_homework_result = new List<HomeworkResult>();
        }
        
        public void ApplyAll()
        {
            ApplySave();
            ApplySettings();
            Debug.Log($"Game loaded: {_path}");
        }

        public void ApplySettings()
        {
        }

        private void ApplySave()
        {
        }
    }
}
