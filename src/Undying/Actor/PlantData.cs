using System;
using Undying.GameData;
using UnityEngine.AddressableAssets;

namespace Undying.Actor
{
    /// <summary>
    /// One crop: its seed, how many days it takes to ripen, what it yields and its model.
    /// </summary>
    [Serializable]
    public class PlantData : IGameData
    {
        public string 作物Id;
        public string 种子;
        public float 成熟时间天;
        public int 种植AP消耗;
        public ItemDescription[] 产物列表 = Array.Empty<ItemDescription>();
        public int 基础产物数量;
        public ItemDescription 额外产物;
        public string 模型;
        public AssetReferenceGameObject modelPrefab;

        public override string GetId() => 作物Id;
    }
}
