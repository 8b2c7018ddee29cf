// Stand-in for the DynamicMeshCutter add-on (namespace DynamicMeshCutter): cut requests on mesh targets, processed in the cutter's Update into two pieces, one each side of the plane.
using System.Collections.Generic;
using UnityEngine;

namespace DynamicMeshCutter
{
    /// <summary>Marks an object whose mesh can be cut.</summary>
    public class MeshTarget : MonoBehaviour
    {
        /// <summary>The animator whose pose the cut follows.</summary>
        public Animator Animator;
    }

    /// <summary>A ragdoll that the cut pieces of a character carry.</summary>
    public class DynamicRagdoll : MonoBehaviour
    {
    }

    /// <summary>One cut: the target and the plane, in world space.</summary>
    public class Info
    {
        public MeshTarget MeshTarget;
        public Vector3 PlaneWorldPosition;
        public Vector3 PlaneWorldNormal;
        public object BoxedUserData;
    }

    /// <summary>What a cut made: the new objects and their mesh targets, the piece on the plane's normal side first.</summary>
    public class MeshCreationData
    {
        public GameObject[] CreatedObjects;
        public MeshTarget[] CreatedTargets;
    }

    public static class MeshCreation
    {
        /// <summary>Moves each piece away from the plane by the separation, along the normal for the first piece and against it for the second.</summary>
        public static void TranslateCreatedObjects(Info info, GameObject[] createdObjects, MeshTarget[] createdTargets, float separation)
        {
            Vector3 normal = info.PlaneWorldNormal.normalized;
            for (int i = 0; i < createdObjects.Length; i++)
            {
                if (createdObjects[i] == null) continue;
                float side = i % 2 == 0 ? 1f : -1f;
                createdObjects[i].transform.position += normal * (separation * side);
            }
        }
    }

    public delegate void OnCut(bool success, Info info);
    public delegate void OnCreated(Info info, MeshCreationData data);

    /// <summary>
    /// Queues cuts and carries them out in Update: the target's object is copied once for each
    /// side of the plane (the copies keep their components), the original is destroyed, and
    /// the callbacks hear of the result.
    /// </summary>
    public class CutterBehaviour : MonoBehaviour
    {
        public float Separation = 0.02f;
        public bool DestroyTargets = true;

        private readonly List<(Info info, OnCut onCut, OnCreated onCreated)> pending = new List<(Info, OnCut, OnCreated)>();

        public void Cut(MeshTarget target, Vector3 worldPosition, Vector3 worldNormal, OnCut onCut = null, OnCreated onCreated = null, object boxedUserData = null)
        {
            if (target == null) return;
            pending.Add((new Info { MeshTarget = target, PlaneWorldPosition = worldPosition, PlaneWorldNormal = worldNormal, BoxedUserData = boxedUserData }, onCut, onCreated));
        }

        protected virtual void Update()
        {
            if (pending.Count == 0) return;
            var cuts = pending.ToArray();
            pending.Clear();
            foreach (var (info, onCut, onCreated) in cuts)
            {
                MeshTarget target = info.MeshTarget;
                if (target == null)
                {
                    onCut?.Invoke(false, info);
                    continue;
                }
                GameObject original = target.gameObject;
                var objects = new GameObject[2];
                var targets = new MeshTarget[2];
                for (int i = 0; i < 2; i++)
                {
                    objects[i] = Instantiate(original, original.transform.position, original.transform.rotation);
                    objects[i].name = original.name + (i == 0 ? " (Positive)" : " (Negative)");
                    targets[i] = objects[i].GetComponentInChildren<MeshTarget>();
                }
                if (DestroyTargets) Destroy(original);
                onCut?.Invoke(true, info);
                onCreated?.Invoke(info, new MeshCreationData { CreatedObjects = objects, CreatedTargets = targets });
            }
        }
    }
}
