using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Holds no behaviour; both Unity callbacks are empty.
    /// </summary>
    public class ResponseCallGoal : MonoBehaviour
    {
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }
    }
}
