/*
 * Marks an object whose rotation BillboardSystem drives: the element registers with a system while
 * enabled, unregisters when disabled, and the system calls SetRotation on it every late update.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Undying
{
    /// <summary>
    /// 用来标记为广告牌的对象，并向 BillboardSystem 注册自己
    /// </summary>
    public class BillboardElement : MonoBehaviour
    {
        [SerializeField]
        private BillboardSystem billboardSystem;
        public bool Inversed
        {
            get => inversed;
            set => inversed = value;
        }
        [SerializeField]
        private bool inversed;
        private Transform _transform;
        /// <summary>
        /// Computed once in Awake from inversed; -1 flips the forward vector, turning the opposite
        /// side of the object toward the camera.
        /// </summary>
        private float _multiplier = 1f; 

        public Vector3 Position => _transform.position;

        private void Awake()
        {
            _transform = transform;
            _multiplier = inversed ? -1f : 1f;       
        }

        private void OnEnable()
        {
            // With no system assigned in the inspector this falls back to the static instance,
            // which is only set after BillboardSystem has loaded.
            if (billboardSystem == null)
            {
                billboardSystem = BillboardSystem.Instance;
            }

            billboardSystem.Register(this);
        }

        private void OnDisable()
        {
            billboardSystem.Unregister(this);
        }

        public void SetRotation(Vector3 forward, Vector3 up)
        {
            _transform.rotation = Quaternion.LookRotation(forward * _multiplier, up);
        }
    }
}
