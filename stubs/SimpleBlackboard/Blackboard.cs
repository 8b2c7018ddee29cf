// Stand-in for the SimpleBlackboard add-on (namespace SimpleBlackboard): a serializable key/value store of bools, ints, strings and Vector3s.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimpleBlackboard
{
    /// <summary>Values by key, one table per type; a missing key reads as the type's default.</summary>
    [Serializable]
    public class Blackboard
    {
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public Dictionary<string, int> ints = new Dictionary<string, int>();
        public Dictionary<string, string> strings = new Dictionary<string, string>();
        public Dictionary<string, Vector3> vector3s = new Dictionary<string, Vector3>();

        /// <summary>Makes the tables that a deserialised blackboard may lack.</summary>
        public void EnSureInit()
        {
            bools ??= new Dictionary<string, bool>();
            ints ??= new Dictionary<string, int>();
            strings ??= new Dictionary<string, string>();
            vector3s ??= new Dictionary<string, Vector3>();
        }

        public bool HasBool(string key) { EnSureInit(); return bools.ContainsKey(key); }
        public bool GetBool(string key) { EnSureInit(); return bools.TryGetValue(key, out bool v) && v; }
        public void SetBool(string key, bool value) { EnSureInit(); bools[key] = value; }

        public bool HasInt(string key) { EnSureInit(); return ints.ContainsKey(key); }
        public int GetInt(string key) { EnSureInit(); return ints.TryGetValue(key, out int v) ? v : 0; }
        public void SetInt(string key, int value) { EnSureInit(); ints[key] = value; }

        public bool HasString(string key) { EnSureInit(); return strings.ContainsKey(key); }
        public string GetString(string key) { EnSureInit(); return strings.TryGetValue(key, out string v) ? v : null; }
        public void SetString(string key, string value) { EnSureInit(); strings[key] = value; }

        public bool HasVector3(string key) { EnSureInit(); return vector3s.ContainsKey(key); }
        public Vector3 GetVector3(string key) { EnSureInit(); return vector3s.TryGetValue(key, out Vector3 v) ? v : default; }
        public void SetVector3(string key, Vector3 value) { EnSureInit(); vector3s[key] = value; }
    }
}
