using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Makes an item that can still be taken glint: while enabled, its renderer's emission pulses.
    /// </summary>
    public class ShinyController : MonoBehaviour
    {
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        [SerializeField] private Color shinyColor = new Color(1f, 0.9f, 0.6f);
        [SerializeField] private float period = 1.5f;

        public MeshRenderer TargetMeshRenderer { get; set; }

        public bool ShinyEnable { get; set; }

        private void Update()
        {
            if (TargetMeshRenderer == null)
            {
                return;
            }
            var strength = ShinyEnable ? Mathf.PingPong(Time.time * 2f / period, 1f) : 0f;
            TargetMeshRenderer.material.SetColor(EmissionColor, shinyColor * strength);
        }
    }
}
