using UnityEngine;

namespace SF
{
    /// <summary>
    /// A debug line shown for a while, then removed.
    /// </summary>
    public class SDebugLine : MonoBehaviour
    {
        [SerializeField] private Color color = Color.red;

        public void Show(Vector3 from, Vector3 to, float time)
        {
            transform.position = from;
            Debug.DrawLine(from, to, color, time);
            Destroy(gameObject, time);
        }
    }
}
