/*
 * Component exposing a serialized wind speed, default 1, through a read-only property; its Update
 * and OnDestroy have empty bodies.
 */
using UnityEngine;

namespace Undying
{
    public class Wind : MonoBehaviour
    {
        public float WindSpeed => windSpeed;

        // Update is called once per frame
        void Update()
        {
            
        }

        private void OnDestroy()
        {
        }


        [SerializeField]
        private float windSpeed = 1f;
    }
}
