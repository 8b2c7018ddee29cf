/*
 * Removes this component from its GameObject once it has existed for more than removeTime seconds
 * of scaled game time.
 */
using UnityEngine;

namespace Undying {
public class DisableTeleportTemporarily : MonoBehaviour
    {
        [SerializeField]
        private float removeTime = 1f;
        float timer = 0;

        public void Update()
        {
            timer += Time.deltaTime;
            if(timer > removeTime )
            {
                Destroy(this);
            }
        }
    }

}
