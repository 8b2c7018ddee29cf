using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The band of Cody's slingshot: while pulling it runs from the fork to the hand, otherwise it
    /// rests between the fork's two ends.
    /// </summary>
    public class SlingshotLineController : MonoBehaviour
    {
        [SerializeField]
        private Transform leftEnd;

        [SerializeField]
        private Transform rightEnd;

        [SerializeField]
        private Transform hand;

        [SerializeField]
        private Transform pouch;

        public bool Pulling { get; set; }

        private void LateUpdate()
        {
            if (pouch == null || leftEnd == null || rightEnd == null)
            {
                return;
            }
            pouch.position = Pulling && hand != null
                ? hand.position
                : (leftEnd.position + rightEnd.position) * 0.5f;
        }
    }
}
