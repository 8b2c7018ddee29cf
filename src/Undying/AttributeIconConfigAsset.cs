/*
 * Maps attribute ids to addressable sprite references and returns the loaded sprite for an id. The
 * lookup scans the list in order and stops at the first matching entry; an id with no entry
 * returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    [System.Serializable]
    public class AttributeAndIconSprite
    {
        public string attributeId;
        public AssetReferenceSprite iconSpriteRef;
    }

    [CreateAssetMenu(menuName = "Undying/AttributeIconConfigAsset")]
    public class AttributeIconConfigAsset : ScriptableObject
    {
        [SerializeField]
        private List<AttributeAndIconSprite> attributeIconlookUp = new List<AttributeAndIconSprite>();
        
        public Sprite GetAttributeIconSprite(string attributeId)
        {
            foreach (var v in attributeIconlookUp)
            {
                if (v.attributeId == attributeId)
                {
                    // Whenever the reference has a finished load or holds an asset, it is released
                    // and loaded again synchronously with WaitForCompletion before Asset is read.
                    if (v.iconSpriteRef.IsDone || v.iconSpriteRef.Asset != null)
                    {
                        v.iconSpriteRef.ReleaseAsset();
                        v.iconSpriteRef.LoadAssetAsync<Sprite>().WaitForCompletion();
                    }

                    return v.iconSpriteRef.Asset as Sprite;
                }
            }

            return null;
        }
    }
}
