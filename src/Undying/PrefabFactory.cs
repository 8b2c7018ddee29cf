/*
 * Instantiates prefabs from PrefabFactoryConfig synchronously by blocking on Addressables, with no
 * parent and not in world space. The HP bar gets a CanvasGroup when it lacks one, and the
 * search-target object is switched into sound mode.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    public static class PrefabFactory
    {
        public static GameObject GetHpBar()
        {
            var hpBar =  Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.hpBarPrefab, null, false).WaitForCompletion();
            if (hpBar.GetComponent<CanvasGroup>() == null)
            {
                hpBar.AddComponent<CanvasGroup>();
            }
            return  hpBar;
        }

        public static GameObject GetSoundSource()
        {
            var sound = Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.searchTargetController, null, false).WaitForCompletion()
                .GetComponent<SearchTargetController>();

            sound.SetAsSound();
            return sound.gameObject;
        }
    }
}
