using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Drives the rain effect: how many drops fall and how fast, and the rain fog; the rain and fog
    /// objects show only while they have something to show.
    /// </summary>
    public class RainController : MonoBehaviour
    {
        [SerializeField] private GameObject rainRoot;
        [SerializeField] private GameObject fogRoot;

        public float rainDropRate;
        public float rainDropSpeed;
        public bool Foging;
        public float fogDensity;
        public bool Rainnig;

        private void Update()
        {
            if (rainRoot != null)
            {
                rainRoot.SetActive(Rainnig && rainDropRate > 0f);
            }
            if (fogRoot != null)
            {
                fogRoot.SetActive(Foging && fogDensity > 0f);
            }
        }
    }
}
