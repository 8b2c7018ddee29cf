using System;
using System.Collections.Generic;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What drifts into an area: up to maxCount items, each present with the given probability,
    /// along the listed paths.
    /// </summary>
    [Serializable]
    public class DriftAreaConfig
    {
        public List<string> paths = new List<string>();
        public int maxCount = 3;
        [Range(0f, 1f)] public float probability = 0.5f;
        public ItemInfo driftItem;
    }
}
