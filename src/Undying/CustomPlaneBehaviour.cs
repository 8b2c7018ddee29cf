/*
 * Cuts a mesh target along this transform's plane and then processes the new pieces. Their root
 * rigidbodies get a fixed mass, their renderers are shown and their ragdoll components are
 * removed. The pieces are then separated and handed to OnMeshCreated.
 */
using System;
using DynamicMeshCutter;
using UnityEngine;

namespace Undying
{
    public class CustomPlaneBehaviour : CutterBehaviour
    {
        public float DebugPlaneLength = 0.3f;
        public Action<MeshCreationData> OnMeshCreated; 
        public void Cut(MeshTarget meshTarget)
        {
            // The cut plane runs through this transform's position along its forward direction.
            // OnCreated receives the created pieces.
            Cut(meshTarget, transform.position, transform.forward, null, OnCreated);
            //unity 物理系统没有在 MeshCuting的方法内更新
            Update();
        }

        private void OnCreated(Info info, MeshCreationData cData)
        {
            foreach (var piece in cData.CreatedObjects)
            {
                // Only a Rigidbody on a piece's root gets mass 10; rigidbodies found only on its
                // children keep their mass.
                if (piece.TryGetComponent<Rigidbody>(out var rigidbody))
                {
                    rigidbody.mass = 10;
                }
            }
            ShowSkins(cData.CreatedObjects);
            RemoveComponents(cData.CreatedObjects);
            MeshCreation.TranslateCreatedObjects(info, cData.CreatedObjects, cData.CreatedTargets, Separation);
            OnMeshCreated?.Invoke(cData);
        }

        private void ShowSkins(GameObject[] createdObjects)
        {
            foreach (var piece in createdObjects)
            {
                // Only the first Renderer found under each piece is enabled, so every piece needs
                // at least one.
                var meshRenderer = piece.GetComponentInChildren<Renderer>();
                meshRenderer.enabled = true;
            }
        }   
        // 移除组件
        private void RemoveComponents(GameObject[] createdObjects)
        {
            foreach (var piece in createdObjects)
            {
                if (piece.TryGetComponent<SliceableRagdoll>(out var sliceableRagdoll))
                {
                    // Destroy takes effect at the end of the frame, so these components still
                    // exist while the rest of OnCreated runs.
                    Destroy(sliceableRagdoll);
                }
                if (piece.TryGetComponent<DynamicRagdoll>(out var dynamicRagdoll))
                {
                    Destroy(dynamicRagdoll);
                }
            }
        }
    }
}
