/*
 * Installs itself as the LogService backend on load, so log and error-log calls reach the Unity
 * console after passing a label filter. A message with labels is dropped unless its labels include
 * every entry of all and at least one entry of any. A message with null labels skips the filter.
 * Kept messages are prefixed with each label in brackets, and ordinary logs also carry the current
 * frame number. Unloading raises LogCleared.
 */
using System;
using System.Linq;
using System.Text;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;


namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/LogSystem")]
    public class LogSystem : GameSystemBase
    {
        [SerializeField] private string[] all;

        /// <summary>
        /// Because the match flag starts false, an empty any array drops every labeled message.
        /// </summary>
        [SerializeField] private string[] any;

        [SerializeField] private bool active;

        private string[] LogLabelTypes => Enum.GetNames(typeof(LogLabelType));
        public event Action<string> LogAdded;
        public event Action LogCleared;

        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }

        private void RegisterServiceImpl()
        {
            LogService.LogImpl = PushLog;
            LogService.LogErrorImpl = PushErrorLog;
        }

        protected override void OnUnload()
        {
            LogCleared?.Invoke();
        }

        private void PushLog(string content, string[] labels)
        {
            if (labels != null)
            {
                // Returns on the first required label that is missing.
                foreach (var a in all)
                {
                    if (!labels.Contains(a)) return;
                }

                bool check = false;
                foreach (var a in any)
                {
                    if (labels.Contains(a))
                    {
                        check = true;
                        break;
                    }
                }

                if (!check) return;
            }


            var sb = new StringBuilder();

            if (labels != null)
            {
                foreach (var l in labels)
                {
                    sb.Append("[" + l + "]");
                }
            }

            sb.Append(content);
            // Example: content Ready with labels {UI} at frame 120 prints [UI]Ready,Frame:120.
            sb.Append(string.Format(",Frame:{0}", Time.frameCount));
           
            Debug.Log(sb);
        }


         /// <summary>
         /// Applies the same filter and prefix as PushLog, but writes an error and adds no frame
         /// number.
         /// </summary>
         private void PushErrorLog(string content, string[] labels)
        {
            if (labels != null)
            {
                foreach (var a in all)
                {
                    if (!labels.Contains(a)) return;
                }

                bool check = false;
                foreach (var a in any)
                {
                    if (labels.Contains(a))
                    {
                        check = true;
                        break;
                    }
                }

                if (!check) return;
            }


            var sb = new StringBuilder();

            if (labels != null)
            {
                foreach (var l in labels)
                {
                    sb.Append("[" + l + "]");
                }
            }

            sb.Append(content);
           
            Debug.LogError(sb);
        }
    }
}
