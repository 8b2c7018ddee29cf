/*
 * Marks a named NPC exit point in the scene and moves itself onto the ground shortly after Awake.
 */
using System.Collections;
using Undying.Service;
using Undying.Utils;
using UnityEngine;

namespace Undying
{
    public class SceneNPCExitPoint : MonoBehaviour
    {
        [SerializeField] private string _pointId;

        /// <summary>
        /// An empty serialized id falls back to the GameObject name, which is then stored in the
        /// field.
        /// </summary>
        public string pointId
        {
            get
            {
                if (string.IsNullOrEmpty(_pointId))
                    _pointId = name;
                return _pointId;
            }
        }


        private void Awake()
        {
            StartCoroutine(ground_init());
        }

        /// <summary>
        /// Waits for the end of two frames, then snaps to the ground with a 0.1 offset.
        /// </summary>
        private IEnumerator ground_init()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            GameUtils.ModifyTargetOnGround(transform, 0.1f);
        }
    }
}
