using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// Static facade over the world's blackboard of named flags and values, and the public save's flags; the save system assigns the *Impl delegates.
    /// </summary>
    public static class BlackboardService
    {
        public static Func<string, bool> GetBoolImpl;
        public static Func<string, int> GetIntImpl;
        public static Func<string, bool> GetPublicBoolImpl;
        public static Func<string, string> GetStringImpl;
        public static Func<string, Vector3> GetVector3Impl;
        public static Func<string, bool> HasBoolImpl;
        public static Func<string, bool> HasIntImpl;
        public static Func<string, bool> HasPublicBoolImpl;
        public static Func<string, bool> HasStringImpl;
        public static Func<string, bool> HasVector3Impl;
        public static Action<string, bool> SetBoolImpl;
        public static Action<string, int> SetIntImpl;
        public static Action<string, bool> SetPublicBoolImpl;
        public static Action<string, string> SetStringImpl;
        public static Action<string, Vector3> SetVector3Impl;

        /// <summary>
        /// The flag, or the default when the blackboard has none under the id.
        /// </summary>
        public static bool GetBool(string id, bool defaultValue = false)
        {
            if (HasBoolImpl != null && !HasBoolImpl(id))
            {
                return defaultValue;
            }

            return GetBoolImpl(id);
        }

        /// <summary>
        /// The number, or the default when the blackboard has none under the id.
        /// </summary>
        public static int GetInt(string id, int defaultValue = 0)
        {
            if (HasIntImpl != null && !HasIntImpl(id))
            {
                return defaultValue;
            }

            return GetIntImpl(id);
        }

        public static bool GetPublicBool(string name)
        {
            return GetPublicBoolImpl(name);
        }

        /// <summary>
        /// The text, or the default when the blackboard has none under the id.
        /// </summary>
        public static string GetString(string id, string defaultValue = null)
        {
            if (HasStringImpl != null && !HasStringImpl(id))
            {
                return defaultValue;
            }

            return GetStringImpl(id);
        }

        /// <summary>
        /// The vector, or the default when the blackboard has none under the id.
        /// </summary>
        public static Vector3 GetVector3(string id, Vector3 defaultValue = default)
        {
            if (HasVector3Impl != null && !HasVector3Impl(id))
            {
                return defaultValue;
            }

            return GetVector3Impl(id);
        }

        public static bool HasBool(string id)
        {
            return HasBoolImpl(id);
        }

        public static bool HasPublicBool(string name)
        {
            return HasPublicBoolImpl(name);
        }

        public static void SetBool(string id, bool value)
        {
            SetBoolImpl?.Invoke(id, value);
        }

        public static void SetInt(string id, int value)
        {
            SetIntImpl?.Invoke(id, value);
        }

        public static void SetPublicBool(string name, bool value)
        {
            SetPublicBoolImpl?.Invoke(name, value);
        }

        public static void SetString(string id, string value)
        {
            SetStringImpl?.Invoke(id, value);
        }

        public static void SetVector3(string id, Vector3 value)
        {
            SetVector3Impl?.Invoke(id, value);
        }
    }
}
