/*
 * Displays one costume entry: its icon, a lock marker and an equipped marker for the character the
 * entry belongs to. Init loads the icon through Addressables, blocking when no load has started,
 * and stores each handle it opens in a list shared by all items so ReleaseAddressableAssets can
 * free them together. The equipped marker compares the entry with that character's current head,
 * body and suit from CostumeManager.
 */
using System.Collections.Generic;
using Undying.Costumes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Undying
{
    public class CostumeItem : MonoBehaviour
    {
        [SerializeField] private Image _imgIcon;
        [SerializeField] private GameObject _lock;
        [SerializeField] private GameObject _EquipAnling;
        [SerializeField] private GameObject _EquipCody;

        /// <summary>
        /// Static, so handles outlive the items that opened them; they stay loaded until
        /// ReleaseAddressableAssets runs.
        /// </summary>
        private static List<AsyncOperationHandle<Sprite>> s_loadedAddressableAssets = new();

        public CostumeInfo Info;

        /// <summary>
        /// Releases only handles that are still valid, then empties the list.
        /// </summary>
        public static void ReleaseAddressableAssets()
        {
            for (int i = 0; i < s_loadedAddressableAssets.Count; i++)
            {
                if (s_loadedAddressableAssets[i].IsValid())
                {
                    Addressables.Release(s_loadedAddressableAssets[i]);
                }
            }
            s_loadedAddressableAssets.Clear();
        }

        public void Init(CostumeInfo info, bool isLocked)
        {
            Info = info;
            
            // load icons
            var spriteAsset = info.IconSpriteAsset;
            if (spriteAsset.RuntimeKeyIsValid())
            {
                // Loads only when nothing has been loaded or requested for this reference;
                // otherwise the loaded asset is used.
                if (spriteAsset.Asset == null && !spriteAsset.OperationHandle.IsValid())
                {
                    // try to load asset
                    var loadingOp = spriteAsset.LoadAssetAsync();
                    // Blocks until the load ends so the sprite is set before Init returns.
                    loadingOp.WaitForCompletion();

                    _imgIcon.sprite = loadingOp.Result;
                    s_loadedAddressableAssets.Add(loadingOp);
                }
                else
                {
                    // asset has loaded
                    _imgIcon.sprite = spriteAsset.Asset as Sprite;
                }
            }

            _lock.SetActive(isLocked);

            SetEquipStates();
        }

        /// <summary>
        /// With the default suit, head and body entries match by id, and the default suit entry
        /// counts only while head and body are also defaults. With any other suit, only the entry
        /// with that suit id matches. Example: default suit, non-default head H and default body
        /// mark head item H as equipped and the default suit entry as not equipped.
        /// </summary>
        private bool IsEquiped(CharacterCostumes costumes)
        {
            // 没有套装
            if (CharacterCostumes.IsDefaultItem(costumes.SuitId))
            {
                if (Info.Type == CostumeType.Head && Info.Id == costumes.HeadId)
                {
                    return true;
                }

                if (Info.Type == CostumeType.Body && Info.Id == costumes.BodyId)
                {
                    return true;
                }

                // 套装
                if (Info.Type == CostumeType.Suit && CharacterCostumes.IsDefaultItem(Info.Id))
                {
                    if (CharacterCostumes.IsDefaultItem(costumes.HeadId)
                        && CharacterCostumes.IsDefaultItem(costumes.BodyId))
                    {
                        return true;
                    }
                }

                return false;
            }

            // 已有套装
            if (Info.Type == CostumeType.Suit && Info.Id == costumes.SuitId)
            {
                return true;
            }

            return false;
        }

        public void SetEquipStates()
        {
            // Any character type other than CharAnlingHashstone is checked against the Cody
            // costumes.
            if (Info.CharType == CostumeCharacterType.CharAnlingHashstone)
            {
                _EquipAnling.SetActive(IsEquiped(CostumeManager.Instance.AnlingCostumes));
            }
            else
            {
                _EquipCody.SetActive(IsEquiped(CostumeManager.Instance.CodyCostumes));
            }
        }
    }
}
