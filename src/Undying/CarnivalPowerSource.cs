/*
 * Power source asset whose availability mirrors a LevelPowerSource actor in the Carnival_01 level
 * of the running game world, while always reporting the same remaining amount.
 */
using Undying;
using Undying.Actor;
using Undying.World;
using SF;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Electricity/CarnivalPowerSource")]
    public class CarnivalPowerSource : PowerSourceAsset
    {
        public override bool CanProvidePower
        {
            get
            {
                if(GameWorldBase.Instance == null)
                {
                    return false;
                }

                string carnivalLevelName = "Carnival_01";
                // Returns for the first LevelPowerSource found among the level's actors, giving
                // true only when it is both fixed and switched on. A missing world, a missing
                // level or no such actor all give false.
                if (GameWorldBase.Instance.levels.TryGetValue(carnivalLevelName, out var carnivalLevel))
                {
                    foreach (var actor in carnivalLevel.Actors.Values)
                    {
                        if(actor is LevelPowerSource levelPowerSource)
                        {
                            return levelPowerSource.isFixed && levelPowerSource.isOn;
                        }
                    }
                }

                return false;
            }
        }

        public override float RemainingPower { get => 999; }
    }
}
