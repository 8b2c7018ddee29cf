/*
 * Stores GameObjects under string keys on a component, so other code can look them up by name.
 * Setting an existing key replaces its object, looking up a missing key returns null, and Clear
 * empties the whole table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 变量扩展
    /// </summary>
    public class VariableExtension : MonoBehaviour
    {
        //字典
        private Dictionary<string, GameObject> goDict = new Dictionary<string, GameObject>();

        /// <summary>
        /// 获取GameObject
        /// </summary>
        public GameObject GetGameObject(string key)
        {
            // A null key makes the dictionary throw ArgumentNullException, both here and in
            // SetGameObject.
            if (goDict.TryGetValue(key, out var go))
            {
                return go;
            }
            return null;
        }

        /// <summary>
        /// 设置GameObject
        /// </summary>
        public void SetGameObject(string key, GameObject go)
        {
            if (goDict.ContainsKey(key))
            {
                goDict[key] = go;
            }
            else
            {
                goDict.Add(key, go);
            }
        }

        /// <summary>
        /// 清理字典
        /// </summary>
        public void Clear()
        {
            goDict.Clear();
        }
    }
}
