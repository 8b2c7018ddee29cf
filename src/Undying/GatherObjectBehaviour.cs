using Undying.Actor;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something in the world that a worker gathers an item from, such as a mushroom or a herb.
    /// Gathering it down starts it growing back over game time; it can be gathered again once fully
    /// grown.
    /// </summary>
    public class GatherObjectBehaviour : MonoBehaviour, IGatherableObject
    {
        [SerializeField] private ItemDescription output;
        [SerializeField] private float growSeconds = 86400f;
        [SerializeField] private string interactId;
        [SerializeField] private GatherAnimationType animationType = GatherAnimationType.BendDown;
        [SerializeField] private Transform anchor;
        [SerializeField] private bool codyCanGather = true;

        private bool _gathered;
        private uint _gatheredTime;

        public GameObject GameObject => gameObject;
        public string InteractId => interactId;
        public GatherAnimationType AnimationType => animationType;
        public Transform AnlingAnchor => anchor != null ? anchor : transform;
        public Vector3 DropPosition => transform.position;
        public bool CodyCanGather => codyCanGather;
        public IWorker Worker { get; private set; }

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

        /// <summary>
        /// Only a fully grown object that nobody is gathering can be gathered.
        /// </summary>
        public (bool, string) CanGather
        {
            get
            {
                if (GetGrowthProgress() < 100f)
                {
                    return (false, "NotMature");
                }

                return Worker == null ? (true, string.Empty) : (false, "Busy");
            }
        }

        /// <summary>
        /// The item one gathering gives.
        /// </summary>
        public ItemInfo Output => output == null ? ItemInfo.Null : ItemService.CreateItemInfo(output.ItemId, output.Count, output.Endurance);

        public void WorkerGatherStart(IWorker worker)
        {
            Worker = worker;
        }

        public void WorkerGatherFinish()
        {
            Worker = null;
        }

        public void WorkerGatherFail()
        {
            Worker = null;
        }

        /// <summary>
        /// Hands out the output; when the gathering costs the object, it starts growing back from
        /// nothing.
        /// </summary>
        public ItemInfo GiveGatherItem(bool costGatherObject)
        {
            Worker = null;
            if (costGatherObject)
            {
                _gathered = true;
                _gatheredTime = TimeService.GetGameTotalSeconds();
            }

            return Output;
        }
    }
}
