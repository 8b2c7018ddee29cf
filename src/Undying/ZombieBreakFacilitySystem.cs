/*
 * Game system that penalizes leaving zombies in the Town level. On each sixty-tick update, it
 * checks two specific enemy group generators there. While either still has zombies it adds 60 to a
 * shared world counter; otherwise it resets the counter to 0. Once the counter reaches
 * breakInterval × 3600 while the player is in another level, a random Town facility breaks and the
 * home generator is switched off. The player is told at once if at home, or later through a
 * blackboard flag read when the system next starts running. The system also supplies the backyard
 * check to ZombieService.
 */
using System;
using System.Linq;
using UnityEngine;
using Undying;
using Undying.Actor;
using Undying.Item;
using Undying.World;
using Undying.GameCharacter;
using Undying.GameSystem;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/ZombieBreakFacilitySystem")]
    public class ZombieBreakFacilitySystem : GameSystemBase
    {
        /// <summary>
        /// Blackboard flag that defers the power-off message until the player is at home.
        /// </summary>
        const string InformFlag = "ZombieTurnOffPower";
        /// <summary>
        /// Only generators whose serialized id matches one of these count as backyard zombies.
        /// </summary>
        readonly Guid[] _backyardEnemyGeneratorGuids = new Guid[]
        {
            new ("10eec5fd-f92d-43e3-ab83-dd98e1b203bb"),
            new ("f511c40e-ce88-423f-a79e-2a8aaaadd55b"),
        };
        
        /// <summary>
        /// Counts in units of 3600; the default 2 means a threshold of 7200, reached after 120
        /// updates of +60 with zombies present.
        /// </summary>
        [SerializeField] private int breakInterval = 2;
        [SerializeField] private string informTerm = "UI/Inform/Zombie/PowerShutDown";

        protected override void OnLoad()
        {
            ZombieService.CheckBackyardHasZombieImpl = CheckBackyardHasZombie;
        }

        protected override void OnStartRunning()
        {
            if (Service.LevelService.CheckInHome())
            {
                // Shows a message deferred by OnReachTime and clears the flag so it appears only
                // once.
                if (Service.BlackboardService.GetBool(InformFlag, false))
                {
                    ShowInform();
                    Service.BlackboardService.SetBool(InformFlag, false);
                }
            }
        }

        protected override void OnUpdatePerSixtyTick()
        {
            var hasZombie = CheckBackyardHasZombie();
            // The threshold is tested before this update's increment and only when the current
            // level is not Town. While the player stays in Town the counter keeps growing, and the
            // break fires on the first update after leaving.
            if (GameWorldBase.Instance.levels.TryGetValue("Town", out var backyard) && Service.LevelService.GetCurrentLevelId() != "Town" && GameWorldBase.Instance.backyardZombieExistTime >= breakInterval * 3600)
            {
                OnReachTime(backyard.levelId);
            }
            
            if (hasZombie)
            {
                GameWorldBase.Instance.backyardZombieExistTime += 60;
            }
            else
            {
                GameWorldBase.Instance.backyardZombieExistTime = 0;
            }
        }

        private void OnReachTime(string levelId)
        {
            Service.LevelService.RandomBreakOneFacility(levelId);
            // 调整电池开关
            ToggleOffElectricityGenerator();
            if (Service.LevelService.CheckInHome())
            {
                ShowInform();
            }
            else
            {
                // The player is elsewhere, so the message is stored for OnStartRunning to show at
                // home.
                Service.BlackboardService.SetBool(InformFlag, true);
            }
            // Resetting here restarts the full interval before another break can happen.
            GameWorldBase.Instance.backyardZombieExistTime = 0;
        }

        private void ToggleOffElectricityGenerator()
        {
            if (GameWorldBase.Instance.HomeElectricityGenerator.isOn)
            {
                GameWorldBase.Instance.HomeElectricityGenerator.isOn = false;
            }
        }

        private void ShowInform()
        {
            var content = LanguageService.GetTranslation(informTerm);
            Service.UIService.ShowInformCustom("HousePowerOn", content);
        }

        /// <summary>
        /// Spawns an item actor at pos by adding it to the given drop container.
        /// </summary>
        private void DropItem(DynamicDropContainer container, ItemInfo itemInfo, Vector3 pos)
        {
            ItemActor item = new ItemActor
            {
                Position = pos,
                itemInfo = itemInfo,
            };
            container.AddActor(item);
        }

        private bool CheckBackyardHasZombie()
        {
            bool hasZombie = false;
            if (GameWorldBase.Instance.levels.TryGetValue("Town", out var backyard))
            {
                foreach (var act in backyard.Actors)
                {
                    if (act.Value is EnemyGroupGeneratorActor gen)
                    {
                        byte[] serializedId = gen.GetSerializedId();
                        // Each generator's serialized id bytes are turned into a Guid for
                        // comparison with the list.
                        if (_backyardEnemyGeneratorGuids.Any(x => x == new Guid(serializedId)))
                        {
                            // Stops at the first listed generator that still has zombies.
                            if (gen._existsCount > 0)
                            {
                                hasZombie = true;
                                break;
                            }
                        }
                    }
                }
            }

            return hasZombie;
        }

        /// <summary>
        /// Sets the counter straight to the threshold, so the next update outside Town triggers a
        /// break.
        /// </summary>
        private void ReachTimeImmediately()
        {
            GameWorldBase.Instance.backyardZombieExistTime = (uint)(breakInterval * 3600);
        }
    }
}
