/*
 * Loads a fixed farm map scene through Addressables on Start, replacing all open scenes and
 * activating it once loaded.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace Undying
{
    public class LightmapTest : MonoBehaviour
    {
        private void Start()
        {
            Addressables.LoadSceneAsync(
                "Assets/_GameAssets/scenes/assets/Map_Farm_01/Scenes/map_farm_01.unity",
                UnityEngine.SceneManagement.LoadSceneMode.Single, true);
        }
    }
}
