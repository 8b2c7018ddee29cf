/*
 * Asset that holds one Addressables reference; FormerlySerializedAs keeps data saved under the old
 * field name scene.
 */
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace UnityEngine
{
    [CreateAssetMenu(menuName = "Undying/Utils/AssetReferenceWrapper")]
    public class AssetReferenceWrapper : ScriptableObject
    {
        [FormerlySerializedAs("scene")]
        public AssetReference asset;
    }
}
