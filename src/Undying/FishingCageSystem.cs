/*
 * Runs catch rolls for every fishing cage in every level of the game world once per sixty ticks,
 * using game time from TimeService. A cage takes part only while it holds bait and has not yet
 * caught anything.
 */
using UnityEngine;
using Undying.GameSystem;
using Undying.Actor;
using Undying.Service;
using Undying.World;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Fishing Cage System")]
    public class FishingCageSystem : GameSystemBase
    {
        protected override void OnUpdatePerSixtyTick()
        {
            var curTimeStamp = TimeService.GetGameTotalSeconds();
            foreach (var kv in GameWorldBase.Instance.levels)
            {
                foreach (var kv2 in kv.Value.Actors)
                {
                    if (kv2.Value is FishingCage fishingCage)
                    {
                        if (!fishingCage.caught && !fishingCage.baitItem.Equals(Undying.Item.ItemInfo.Null))
                        {
                            // Past destroyTimeStamp the bait is lost, and the cage is reset to
                            // empty with no catch.
                            if (curTimeStamp > fishingCage.destroyTimeStamp) // 过了失效时间, 鱼早就吃完了空笼子
                            {
                                fishingCage.caught = false;
                                fishingCage.caughtExtra = false;
                                fishingCage.baitItem = Undying.Item.ItemInfo.Null;
                            }
                            else
                            {
                                // A roll happens once more than catchInterval seconds have passed
                                // since the last one; with an interval of 30 and a last roll at
                                // 100, it comes after 130, not at 130. A success marks the catch,
                                // uses up the bait and rolls again against extraRate. The
                                // timestamp is updated whether or not the roll succeeds.
                                if (curTimeStamp - fishingCage.lastCalculateTimeStamp > fishingCage.catchInterval)
                                {
                                    if (Random.Range(0f, 1f) < fishingCage.catchRate)
                                    {
                                        fishingCage.caught = true;
                                        fishingCage.baitItem = Undying.Item.ItemInfo.Null;
                                        if (Random.Range(0f, 1f) < fishingCage.extraRate)
                                        {
                                            fishingCage.caughtExtra = true;
                                        }
                                    }

                                    fishingCage.lastCalculateTimeStamp = curTimeStamp;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
