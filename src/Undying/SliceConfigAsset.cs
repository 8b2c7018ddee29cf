/*
 * An asset, editable in the inspector, that holds the impulse strength applied to sliced pieces.
 */
using DynamicMeshCutter;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Slice/SliceConfigAsset")]
    
    public class SliceConfigAsset:ScriptableObject
    {
        public float sliceForcePower = 50f;//切片施加的力
    }
}
