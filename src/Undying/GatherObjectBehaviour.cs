using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something in the world that gives an item when gathered and grows back over game time.
    /// </summary>
    public class GatherObjectBehaviour : MonoBehaviour
    {
        [SerializeField] private ItemDescription output;
        [SerializeField] private float growSeconds = 86400f;

        private bool _gathered;
        private uint _gatheredTime;

        /// <summary>
        /// Growth since the last gathering, 0 to 100; an object never gathered is fully grown.
        /// </summary>
        public float GetGrowthProgress()
        {
            if (!_gathered || growSeconds <= 0)
            {
                return 100f;
            }

            var elapsed = TimeService.GetGameTotalSeconds() - _gatheredTime;
            return Mathf.Clamp(elapsed / growSeconds * 100f, 0f, 100f);
        }

        public (bool, string) CanGather => GetGrowthProgress() >= 100f ? (true, string.Empty) : (false, "NotMature");

        /// <summary>
        /// The item one gathering gives.
        /// </summary>
        public ItemInfo Output => output == null ? ItemInfo.Null : ItemService.CreateItemInfo(output.ItemId, output.Count, output.Endurance);

        /// <summary>
        /// Starts growing back from nothing.
        /// </summary>
        public void Gather()
        {
            _gathered = true;
            _gatheredTime = TimeService.GetGameTotalSeconds();
        }
    }
}
