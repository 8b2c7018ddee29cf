/*
 * Each frame, copies world positions and rotations from source transforms, matched by bone name,
 * onto the bones of the child skinned mesh renderer. Init must run first to supply the name map
 * and the sorted bone list; until it has run, Update returns early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    public class BonesSyncer : MonoBehaviour
    {
        private SkinnedMeshRenderer _skinnedMeshRenderer;
        private Dictionary<string, Transform> _boneDic;
        private Transform[] _bones;

        private void Update()
        {
            if(_boneDic==null) return;
            if(_skinnedMeshRenderer==null) return;
            foreach (var bone in _bones)
            {
                // Bones with no source of the same name are left where they are.
                if(!_boneDic.TryGetValue(bone.name, out var srcBone)) continue;
                bone.position = srcBone.position;
                bone.rotation = srcBone.rotation;
            }
        }

        public void Init(Dictionary<string, Transform> dic)
        {
            _boneDic = dic;
            _skinnedMeshRenderer=GetComponentInChildren<SkinnedMeshRenderer>();
            _bones = _skinnedMeshRenderer.bones.ToArray();
            // Shallowest bones come first, so parents are set before their children.
            Array.Sort(_bones, (a, b) => CalculateDepth(a) - CalculateDepth(b));
        }

        private static int CalculateDepth(Transform target)
        {
            // The count includes the bone itself, so a root transform is 1 and its child is 2;
            // only the differences between depths matter when sorting.
            var depth = 1;
            for (var current = target.parent; current != null; current = current.parent)
                depth++;

            return depth;
        }
    }
}
