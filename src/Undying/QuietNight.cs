/*
 * Random event asset that only reports its inspector message, returning it from GetMessage and
 * writing it to the Unity log when the event happens.
 */
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/RandomEvent/QuietNight")]
    public class QuietNight : RandomEventBase
    {
        [SerializeField]
        private string message = "安静的晚上";

        public override string GetMessage()
        {
            return message;
        }

        public override void OnEvenHappen()
        {
            Debug.Log(message);
        }
    }
}
