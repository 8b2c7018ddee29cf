/*
 * Asset that lists each page id with its Addressables prefab and cache flag. After deserialization
 * it maps ids to array positions, so lookups don't scan the array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace MiniUI
{
    [CreateAssetMenu(menuName = "MiniUI/UIPageConfig")]
    public class UIPageConfig : ScriptableObject, ISerializationCallbackReceiver
    {
        public UIPageInfo[] PageInfos;

        private Dictionary<string, int> _pageInfoDic    = new Dictionary<string, int>();

        public void OnBeforeSerialize()
        {
        
        }

        /// <summary>
        /// The map is rebuilt on every deserialize. Duplicate ids keep the last index; for example,
        /// ids A, B, A map A to 2.
        /// </summary>
        public void OnAfterDeserialize()
        {
            _pageInfoDic.Clear();
            for (int i = 0; i < PageInfos.Length; i++)
            {
                var info                    = PageInfos[i];
                _pageInfoDic[info.PageId]   = i;
            }
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException from the dictionary lookup; the same applies
        /// in IsPageCached.
        /// </summary>
        public AssetReference GetAssetRefByPageId(string pageId)
        {
            var pageInfo = PageInfos[_pageInfoDic[pageId]];
            return pageInfo.PrefabAsset;
        }
        
        public bool IsPageCached(string pageId)
        {
            var pageInfo = PageInfos[_pageInfoDic[pageId]];
            return pageInfo.Cached;
        }
    }
}
