/*
 * Obsolete component that holds a serialized FaceDownFaceUpData and exposes it read-only.
 */
using System;
using UnityEngine;

namespace Undying
{
    [Obsolete]
    public class FaceDownFaceUpConfig : MonoBehaviour
    {
        [SerializeField] 
        private FaceDownFaceUpData data;

        public FaceDownFaceUpData Data => data;
    }

}
