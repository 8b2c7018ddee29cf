/*
 * Replaces this character with a sliced copy. It places the sliceable prefab at this transform,
 * copies the materials and the current bone pose, and cuts the copy. Each resulting piece then
 * either follows the live skeleton or is pushed away. The original renderer is hidden once the
 * clone reports its created meshes, and the clone's own renderer is hidden after the cut.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class SliceableRagdollCreator : MonoBehaviour
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private Animator animator;
        [SerializeField] private Transform[] bones; //用于追踪的骨骼
        

        public CustomPlaneBehaviour CutterPlane { get; private set; }

        public GameObject[] Cut(SliceType sliceType, Vector3 direction)
        {
            var clone = Instantiate(prefab, transform.position, transform.rotation);
            var newSliceable = clone.GetComponent<SliceableRagdoll>();
            var oldSkinMeshRenderer=GetComponentInChildren<SkinnedMeshRenderer>();
            var newSkinMeshRenderer=newSliceable.GetComponentInChildren<SkinnedMeshRenderer>();
            newSkinMeshRenderer.sharedMaterials = oldSkinMeshRenderer.sharedMaterials;//拷贝角色
            // Hiding the original renderer is deferred to the clone's mesh-created callback.
            newSliceable.OnMeshCreated = () => { oldSkinMeshRenderer.enabled = false; };
            CutterPlane = newSliceable.GetSlicePlane(sliceType);
            var pose = SliceableRagdoll.CreatePose(bones, false);
            newSliceable.Cut(sliceType, pose);
            // Keeps the source animator evaluating even when culled, because pieces that have an
            // Animator copy the tracked bones every frame.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            foreach (var piece in newSliceable.MeshCreationData.CreatedObjects)
            {
                if (piece.TryGetComponent<Animator>(out var animator))
                {
                    var bonesDic = new Dictionary<string, Transform>();
                    foreach (var t in bones)
                    {
                        // Dictionary.Add throws if two tracked bones share a name.
                        bonesDic.Add(t.name, t);
                    }
                    piece.AddComponent<BonesSyncer>().Init(bonesDic);
                }
                //给每个对象都按照作用力的方向加一个力
                foreach (var rigidbody in piece.GetComponentsInChildren<Rigidbody>())
                {
                    var force = direction.normalized * SingletonData.SliceConfig.sliceForcePower;
                    rigidbody.AddForceAtPosition(force, CutterPlane.transform.position, ForceMode.Impulse);
                    break;
                }
                piece.AddComponent<BodyPart>();
            }
            clone.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            return newSliceable.MeshCreationData.CreatedObjects;
        }
        
      
    }
}
