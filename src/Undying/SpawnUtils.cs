/*
 * Instantiates the time progress bar prefab from a fixed asset path and returns its ProgressBar360
 * component.
 */
using SF;
using UnityEngine;

namespace Undying
{
    public static class SpawnUtils
    {
        const string _assetPPath_CashedProgressBar_Base = "Assets/_GameAssets/ui/ui3d/TimeProgressBar.prefab";
        public static ProgressBar360 CreateTimeProgressBar()
        {
            return SUtils.InstantiatePrefabAsset(_assetPPath_CashedProgressBar_Base).GetComponent<ProgressBar360>();
        }
    }
}
