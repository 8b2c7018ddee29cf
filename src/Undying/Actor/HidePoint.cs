/*
 * Defines a saved hiding spot and the behaviour that lets a worker hide in it. Only the searched
 * flag is saved. Rewards are rolled again on every Bind, from dungeon config when inside a dungeon
 * or from the authored drop item otherwise. PlayerEnter records the hidden worker, and PlayerExit
 * gives the rewards once, to a Cody worker, if CodyService allows discovery.
 * CheckTargetInShootRange tests a horizontal wedge that OnDrawGizmosSelected draws in the editor.
 */
using System;
using System.Linq;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using Undying.Interaction;

namespace Undying.Actor
{
    [Serializable]
    public class HidePoint : GameActor
    {
        /// <summary>
        /// Persists across saves, so rewards from a spot are given out at most once per actor.
        /// </summary>
        public bool searched = false;
    }

    public class HidePointBehaviour : MonoActorBehaviour<HidePoint>, IInteractTarget, IHidePoint
    {
        [SerializeField]
        private string titleTerm = "可藏身的地方";
        
        [SerializeField]
        private Transform enterHidePointAnchor;

        [SerializeField]
        private float angle = 30f;

        [SerializeField]
        private ItemDescription dropItem;

        [SerializeField]
        private float rotate;
        
        private IWorker _hiddenPlayer;
        private HidePoint _hidePoint;

        private ItemInfo[] rewardItems;
        public GameObject Obj => gameObject;

        public Transform EnterAnchor => enterHidePointAnchor;
        /// <summary>
        /// Entering and leaving both use the same anchor transform.
        /// </summary>
        public Transform ExitAnchor => enterHidePointAnchor;
        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 1;

        public Vector3 GetOperationTipPosition() => transform.position;
        
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        public string GetDialogTitle() => Language.GetTheTranslation(titleTerm);
        
        public bool WithHiddenPlayer => _hiddenPlayer != null;

        public ItemDescription AuthoringDropItem { get => dropItem; set => dropItem = value; }

        private void OnDrawGizmosSelected()
        {
            // Draws the same wedge that CheckTargetInShootRange tests: two 5-unit edges at rotate
            // ± angle/2 around the up axis, joined by a closing line.
            var hideTf = transform;
            var look = hideTf.forward;
            var position = hideTf.position;
            var half = angle / 2;
            
            var half1Dir = Quaternion.AngleAxis(rotate - half, Vector3.up) * look;
            var half1Position = position + half1Dir * 5f;
            Gizmos.DrawLine(position, half1Position);
            
            var half2Dir = Quaternion.AngleAxis(rotate + half, Vector3.up) * look;
            var half2Position = position + half2Dir * 5f;
            Gizmos.DrawLine(position, half2Position);
            
            Gizmos.DrawLine(half1Position, half2Position);
        }
        
        public bool CheckTargetInShootRange(Vector3 targetPos)
        {
            //夹角, 的算法
            var tf = transform;
            // Both vectors are flattened to the XZ plane, so height differences never affect the
            // test.
            var dir = targetPos - tf.position;
            dir.y = 0;
            var look = tf.forward;
            look.y = 0;
            var rayDir = Quaternion.AngleAxis(rotate, Vector3.up) * look;
            var myAngle = Vector3.Angle(dir, rayDir);
            var half = angle / 2;
            // The comparison is strict. With angle 30 the half is 15, so a target 10° off the
            // rotated forward direction is in range and one exactly 15° off is not.
            return myAngle < half;
        }

        public Vector3 GetEnterHidePointPosition()
        {
            return enterHidePointAnchor.position;
        }

        public Vector3 GetEnterHidePointDirection()
        {
            var direction = enterHidePointAnchor.forward;
            // Drops the vertical part so a worker entering the spot stays level. The result is not
            // renormalized.
            direction.y = 0;
            return direction;
        }

        public void PlayerEnter(IWorker player)
        {
            _hiddenPlayer = player;
        }

        public void PlayerExit()
        {
            // If the spot was never bound this returns early, and the hidden worker reference is
            // kept rather than cleared.
            if (_hidePoint == null)
                return;
            if (_hiddenPlayer is ICody)
            {
                if (CodyService.CanDiscoverHiddenItem)
                {
                    if (!_hidePoint.searched)
                    {
                        _hidePoint.searched = true;
                        // The flag is set before the empty check, so a spot that rolled no rewards
                        // is still marked searched.
                        if (rewardItems.Length > 0)
                        {
                            var item = rewardItems[0];
                            // The bubble names only the first reward item, while the bonus UI and
                            // the inventory loop cover all of them.
                            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PropHidePoint, "HidePoint", Language.GetTheTranslation("Item/"+item.itemId));
                            UIService.ShowBonusItem(rewardItems,1);
                            foreach (var itemInfo in rewardItems)
                            {
                                // Each item the team inventory cannot take is dropped on the
                                // ground within radius 1 of the spot, so no reward is lost.
                                if (!InventoryService.TryReceiveTeamItem(itemInfo))
                                {
                                    ItemService.DropItemAtCircleRandom(itemInfo, transform.position, 1f, true);
                                }
                            }
                            EventService.TriggerCodyFoundEvent(SearchPointType.HidePoint);
                        }
                    }
                }
            }
            
            _hiddenPlayer = null;
        }

        public override void Bind(HidePoint actor)
        {
            _hidePoint = actor;

            // Starts empty so that outside dungeons, or with no valid authored drop, PlayerExit
            // finds zero rewards.
            rewardItems = Array.Empty<ItemInfo>();
            if (DungeonService.InDungeon)
            {
                var dungeonId = DungeonService.GetCurrentDungeonBelongTo();
                var levelId = LevelService.GetCurrentLevelId();

                var dungeonHideConfig =
                    SingletonData.DungeonResourceConfigDatabase.GetDungeonHideConfig(dungeonId, levelId);
                
                var tradeGroups = new WeightedList<TradeGroup>();
                foreach (var tradeGroup in dungeonHideConfig.TradeGroups)
                {
                    tradeGroups.Add(new WeightedValue<TradeGroup>
                    {
                        weight = tradeGroup.weight,
                        value = tradeGroup
                    });
                }
                // First one trade group is chosen by weight, then that group's items form a second
                // weighted pool.
                var targetGroup = tradeGroups.RandomElement();
                
                var dungeonTradeGroup =  SingletonData.DungeonResourceConfigDatabase.GetDungeonTradeGroupConfig(targetGroup.id);
                var itemPool = new WeightedList<ItemInfo>();
                foreach (var item in dungeonTradeGroup.TradeItems)
                {
                    itemPool.Add(new WeightedValue<ItemInfo>()
                    {
                        weight = item.weight,
                        value = ItemService.CreateItemInfo(item.itemId, UnityEngine.Random.Range(item.countMin, item.countMax+1))
                    });
                }
                
                // The number of rewards is drawn inclusively from TradeItemMin to TradeItemMax by
                // the same +1 rule.
                var count = UnityEngine.Random.Range(dungeonHideConfig.TradeItemMin, dungeonHideConfig.TradeItemMax + 1);
                rewardItems =  System
                    .Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(new int[count], x =>
                    {
                        // Each draw is with replacement, so one pool entry can appear several
                        // times. A fresh ItemInfo is created each time so the array elements are
                        // separate objects.
                        var item = itemPool.RandomElement();
                        return ItemService.CreateItemInfo(item.itemId, item.count, item.endurance);
                    }));
            }
            else
            {
                if(!string.IsNullOrEmpty(dropItem.ItemId) && dropItem.Count > 0)
                    rewardItems = new ItemInfo[] { ItemService.CreateItemInfo(dropItem.ItemId, dropItem.Count) };
            }
        }

        public override HidePoint Get_NewActor()
        {
            return new HidePoint
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                searched = false,
            };
        }
    }
}
