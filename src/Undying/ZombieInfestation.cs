/*
 * Random event whose only action is to raise the house-destroyed event on the event bus. Its
 * message, broken count and attribute changes are inspector data exposed through getters.
 */
using Undying.EventBus;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/RandomEvent/ZombieInfestation")]
    public class ZombieInfestation : RandomEventBase
    {
        [SerializeField]
        private int borkenCount;

        [SerializeField]
        private string message;

        [SerializeField]
        private AttributeChangeInfo[] AttributeChanges;

        [SerializeField]
        private StringConstant houseBeDestroyedEvent;

        private string log;

        public int BrokenCount => borkenCount;

        public override string GetMessage()
        {
            return message;
        }

        /// <summary>
        /// Attribute changes and the broken count are not applied here; only the event name from
        /// the StringConstant is sent.
        /// </summary>
        public override void OnEvenHappen()
        {
            EventBusSystem.Instance.Trigger(houseBeDestroyedEvent.Value);
        }

        public AttributeChangeInfo[] GetAttributeChanges()
        {
            return AttributeChanges;
        }
    }
}
