using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying.Costumes
{
    /// <summary>
    /// A costume of a character: its slot, its name, icon and prefab, whether it is hidden
    /// unless its DLC is installed, and the redemption code that unlocks it (if any).
    /// </summary>
    [Serializable]
    public class CostumeInfo
    {
        [SerializeField] private string id;
        [SerializeField] private CostumeType type;
        [SerializeField] private CostumeCharacterType charType;
        [SerializeField] private string nameTextKey;
        [SerializeField] private AssetReferenceSprite iconSpriteAsset;
        [SerializeField] private AssetReference prefabAsset;
        [SerializeField] private bool hide;
        [SerializeField] private string redemptionCode;
        [SerializeField] private uint dlcId;

        public string Id => id;
        public CostumeType Type => type;
        public CostumeCharacterType CharType => charType;
        public string NameTextKey => nameTextKey;
        public AssetReferenceSprite IconSpriteAsset => iconSpriteAsset;
        public AssetReference PrefabAsset => prefabAsset;
        public bool Hide => hide;
        public string RedemptionCode => redemptionCode;

        /// <summary>
        /// The DLC the costume comes with, 0 for none.
        /// </summary>
        public uint GetDLCId()
        {
            return dlcId;
        }
    }
}
