// Stand-in for Cinemachine (namespace Cinemachine): virtual cameras with priority, the brain that follows the live one, pipeline components and impulse sources.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;

        public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    /// <summary>Keeps the enabled virtual cameras in the order they were enabled.</summary>
    public sealed class CinemachineCore
    {
        public static CinemachineCore Instance { get; } = new CinemachineCore();

        private readonly List<CinemachineVirtualCameraBase> active = new List<CinemachineVirtualCameraBase>();

        internal void Add(CinemachineVirtualCameraBase vcam)
        {
            active.Remove(vcam);
            active.Add(vcam);
        }

        internal void Remove(CinemachineVirtualCameraBase vcam) => active.Remove(vcam);

        /// <summary>The enabled camera with the highest priority; of equal ones, the last enabled.</summary>
        internal CinemachineVirtualCameraBase Live()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (var vcam in active)
            {
                if (vcam == null || !vcam.isActiveAndEnabled) continue;
                if (best == null || vcam.Priority >= best.Priority) best = vcam;
            }
            return best;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        [SerializeField] public int m_Priority = 10;
        [SerializeField] public Transform m_Follow;
        [SerializeField] public Transform m_LookAt;

        public string Name => name;
        public int Priority { get => m_Priority; set => m_Priority = value; }
        public virtual Transform Follow { get => m_Follow; set => m_Follow = value; }
        public virtual Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;
        public bool IsValid => this != null;

        protected virtual void OnEnable() => CinemachineCore.Instance.Add(this);
        protected virtual void OnDisable() => CinemachineCore.Instance.Remove(this);
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] public LensSettings m_Lens = LensSettings.Default;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }

    /// <summary>A stage of a virtual camera's pipeline (body or aim).</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10f;
    }

    /// <summary>
    /// Sits on the camera and follows the live virtual camera: each late update the camera takes
    /// the live one's position and rotation.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod
        {
            FixedUpdate,
            LateUpdate,
            SmartUpdate,
        }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;

        public ICinemachineCamera ActiveVirtualCamera => CinemachineCore.Instance.Live();

        private void LateUpdate()
        {
            var live = CinemachineCore.Instance.Live();
            if (live == null) return;
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
        }
    }

    /// <summary>Raises camera impulses; the stand-in keeps the ones raised, newest last.</summary>
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public static readonly List<Vector3> Raised = new List<Vector3>();

        public void GenerateImpulse(Vector3 velocity)
        {
            Raised.Add(velocity);
            if (Raised.Count > 64) Raised.RemoveAt(0);
        }
    }
}
