/*
 * Holds a ragdoll pose, set in the inspector or through SetPose, and on ApplyPose applies it to
 * the first child skinned mesh renderer, if there is one.
 */
using UnityEngine;

namespace Undying
{
   public class RagdollPoseSetter : MonoBehaviour
    {
        [SerializeField] private SliceableRagdoll.Pose pose;

        public void SetPose(SliceableRagdoll.Pose p)
        {
            pose = p;
        }

        public void ApplyPose()
        {
            var skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
                SliceableRagdoll.ApplyPose(skinnedMeshRenderer, pose, false);
            
        }
    }
}
