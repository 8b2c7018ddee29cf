/*
 * Cuts a skinned character into mesh pieces at one of five per-limb planes and poses the pieces.
 * Cut picks the limb's config, optionally applies that limb's pre-cut pose to the bones, then
 * hands the mesh to the plane. The plane reports the created pieces through OnCreated, which
 * stores them, notifies listeners and schedules each piece for destruction. Cut then poses every
 * piece from the caller's pose. Static helpers capture bone poses by name and write them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying;

public class SliceableRagdoll : MonoBehaviour
{
    [Serializable]
    public class Pose
    {
        [Serializable]
        public struct NameAndTransform
        {
            public string name;
            /// <summary>
            /// Holds local or world values depending on the flag used when the pose was captured.
            /// </summary>
            public PosAndRot transform;
        }

        [Serializable]
        public struct PosAndRot
        {
            public Vector3 position;
            public Quaternion rotation;
        }

        public NameAndTransform[] nodes;
    }

    [Serializable]
    public class PartSliceConfig
    {
        public CustomPlaneBehaviour slicePlane;
        public Pose slicePose;
    }

    /// <summary>
    /// One config per SliceType. GetConfig maps the enum onto these five fields.
    /// </summary>
    [SerializeField] private PartSliceConfig head;
    [SerializeField] private PartSliceConfig leftArm;
    [SerializeField] private PartSliceConfig rightArm;
    [SerializeField] private PartSliceConfig leftLeg;
    [SerializeField] private PartSliceConfig rightLeg;
    /// <summary>
    /// Seconds each created piece lives before DelayDestroy removes it.
    /// </summary>
    private const float disappearTime = 10f;

    /// <summary>
    /// Chooses the limb used by the parameterless ApplyPose.
    /// </summary>
    [SerializeField] private SliceType selectedSliceType;
    /// <summary>
    /// Invoked from OnCreated, after MeshCreationData has been set.
    /// </summary>
    public Action OnMeshCreated;

    /// <summary>
    /// Set only in OnCreated. It stays null until the first cut reports back.
    /// </summary>
    public DynamicMeshCutter.MeshCreationData MeshCreationData { get; private set; }

    private PartSliceConfig GetConfig(SliceType sliceType)
    {
        // Any SliceType value other than the five limbs throws ArgumentOutOfRangeException.
        return sliceType switch
        {
            SliceType.Head => head,
            SliceType.LeftArm => leftArm,
            SliceType.RightArm => rightArm,
            SliceType.LeftLeg => leftLeg,
            SliceType.RightLeg => rightLeg,
            _ => throw new ArgumentOutOfRangeException(nameof(sliceType), sliceType, null)
        };
    }

    private void ApplyPose()
    {
        var config = GetConfig(selectedSliceType);
        ApplyPose(GetComponentInChildren<SkinnedMeshRenderer>(), config.slicePose);
    }

    public void Cut(SliceType sliceType, Pose originPose)
    {
        // The target's Animator is set from this GameObject before the plane cuts.
        var toCut = GetComponentInChildren<DynamicMeshCutter.MeshTarget>();
        toCut.Animator = GetComponent<Animator>();

        var config = GetConfig(sliceType);
        var planeBehaviour = config.slicePlane;
        var slicePose = config.slicePose;

        // The pose is applied only when it has at least one node. An empty or missing pose leaves
        // the bones as they are.
        if (slicePose != null && slicePose.nodes != null && config.slicePose.nodes.Length > 0)
        {
            ApplyPose(GetComponentInChildren<SkinnedMeshRenderer>(), config.slicePose);
        }

        // The callback must be wired before Cut so that OnCreated receives this cut's data.
        planeBehaviour.OnMeshCreated = OnCreated;
        planeBehaviour.Cut(toCut);

        // Reads the data set by OnCreated, so this loop relies on the callback having fired inside
        // planeBehaviour.Cut. Otherwise it sees the previous cut's data, or null.
        foreach (var go in MeshCreationData.CreatedObjects)
        {
            // Every piece gets the caller's originPose, while the slice pose above only shaped the
            // mesh for cutting.
            var poseSetter = go.AddComponent<RagdollPoseSetter>();
            poseSetter.SetPose(originPose);
            poseSetter.ApplyPose();
        }
    }

    void OnCreated(DynamicMeshCutter.MeshCreationData cData)
    {
        MeshCreationData = cData;
        
        // Listeners run before the DelayDestroy components are added, and can read
        // MeshCreationData.
        OnMeshCreated?.Invoke();
        
        foreach (var go in MeshCreationData.CreatedObjects)
        {
            var delayDestory = go.AddComponent<DelayDestroy>();
            // Each piece destroys itself after disappearTime, 10 seconds.
            delayDestory.remainTime = disappearTime;
        }
    }

    public static Pose CreatePose(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        // Captures local-space values, because the two-argument overload defaults to local.
        return CreatePose(skinnedMeshRenderer.bones);
    }
    
    /// <summary>
    /// Produces one node per bone, in bone order, holding either local or world position and
    /// rotation.
    /// </summary>
    public static Pose CreatePose(Transform[] bones, bool local = true)
    {
        var newPose = new Pose();
        var nodes = new List<Pose.NameAndTransform>();

        foreach (var bone in bones)
        {
            var locInfo = new Pose.NameAndTransform();
            locInfo.name = bone.name;
            if (local)
            {
                locInfo.transform.position = bone.localPosition;
                locInfo.transform.rotation = bone.localRotation;
            }
            else
            {
                locInfo.transform.position = bone.position;
                locInfo.transform.rotation = bone.rotation;
            }

            nodes.Add(locInfo);
        }

        newPose.nodes = nodes.ToArray();
        return newPose;
    }

    public static void ApplyPose(SkinnedMeshRenderer skinnedMeshRenderer, Pose pose, bool local = true)
    {   
        var bones = skinnedMeshRenderer.bones;
        // Each node is matched to the first bone with the same name. A node with no matching bone
        // leaves bone null, and the next access throws.
        foreach (var node in pose.nodes)
        {
            var bone = Array.Find(bones, b => b.name == node.name);
            // The local flag must match the space the pose was captured in, or the bones land in
            // the wrong place.
            if (local)
            {
                bone.localPosition = node.transform.position;
                bone.localRotation = node.transform.rotation;
            }
            else
            {
                // World-space application logs the bone's position before and after the write.
                Debug.Log($"{bone.name} Before {bone.position}");
                bone.position = node.transform.position;
                bone.rotation = node.transform.rotation;
                Debug.Log($"{bone.name} After {bone.position}");
            }
        }
    }

    public CustomPlaneBehaviour GetSlicePlane(SliceType sliceType) => GetConfig(sliceType).slicePlane;
}
