/*
 * Runs poison fog as a game system. On load it plugs its handlers into PoisonFogService. On start
 * it seeds a tracked list with two player characters; when the current level has fog, it shows an
 * entry notice and queues a one-time tutorial. Every sixty ticks it drops tracked objects that no
 * longer exist, decides whether each remaining one should be poisoned, and changes an object's
 * state only when that decision differs. Other code adds or removes tracked objects, records fog
 * damage toward an achievement and rolls a zombie drop through the registered service calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using SF;
using Undying.Buff;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Performance;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/PoisonFogSystem")]
    public class PoisonFogSystem : GameSystemBase
    {
        /// <summary>
        /// Chance from 0 to 1 that GetZombieSpecialDropInFog returns the configured drop; for
        /// example, 0.25 gives the drop on about a quarter of calls.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float dropProbability = 1;

        [SerializeField] private ItemMaterial zombieFogDrop;

        [SerializeField]
        private YarnProgram tutorialYarnProgram;

        [SerializeField]
        private float informDelayTime = 1;

        private System.Threading.CancellationTokenSource _tokenSource;
        private readonly List<IPoisonable> _poisonableList = new();
        /// <summary>
        /// Entries that no longer exist are gathered here and removed after the scan, because
        /// removing from the list while enumerating it would throw.
        /// </summary>
        private readonly HashSet<IPoisonable> _poisonableToRemove = new();

        protected override void OnLoad()
        {
            RegisterServiceImpl();
            _tokenSource = new CancellationTokenSource();
        }

        protected override void OnStartRunning()
        {
            if (PoisonFogService.CheckCurrentLevelHasPoisonFog())
                UIService.ShowInform("PoisonousFog_StepIn");

            // Clearing before adding keeps a restart from tracking the two players twice, but it
            // also drops anything registered earlier.
            _poisonableList.Clear();
            _poisonableList.Add(GameWorldBase.Instance.anling);
            _poisonableList.Add(GameWorldBase.Instance.cody);

            if (PoisonFogService.CheckCurrentLevelHasPoisonFog())
            {
                DelayAndShowTutorialAsync(GameRuntime.Instance.GetCancellationTokenOnDestroy()).Forget();
            }
        }

        private async UniTaskVoid DelayAndShowTutorialAsync(CancellationToken token)
        {
            // Waits for the GamePlay state, then for the configured delay in seconds; both waits
            // end by cancellation when the GameRuntime object is destroyed.
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.GamePlay,
                        cancellationToken: token);
            await UniTask.Delay(TimeSpan.FromSeconds(informDelayTime),
                cancellationToken: token);
            
            
            // Requires a main player implementing IAnling and a partner implementing ICody. The
            // blackboard flag is set before queueing, so the tutorial is queued once per flag.
            if (CharacterService.GetMainPlayer() is IAnling
                && CharacterService.GetPartnerPlayer() is ICody
                && !BlackboardService.GetBool("PoisonFogTutorial"))
            {
                BlackboardService.SetBool("PoisonFogTutorial", true);
                // The state moves from 1 (tutorial shown) to 2 (conversation started once no
                // dialog shows) and then to 3 (conversation closed). The performance reports
                // complete only on that last step, and state 0 never completes.
                int state = 0;
                PerformanceService.AddPerformanceToQueue(new CustomPerformance(onStart: () =>
                {
                    UIService.ShowTutorial("Tutorial_PoisonFog");
                    state = 1;
                }, checkComplete: () =>
                {
                    switch (state)
                    {
                        case 1:
                            if (!UIService.CheckAnyDialogShowing())
                            {
                                DialogueService.StartConversation(tutorialYarnProgram, "FirstMeet_PoisonousFog");
                                state = 2;
                            }

                            break;
                        case 2:
                            if (!UIService.CheckAnyDialogShowing())
                            {
                                state = 3;
                                return true;
                            }

                            break;
                    }

                    return false;
                }));
            }

            
        }

        /// <summary>
        /// Runs once per sixty ticks; the mask wear below counts time in these same sixty-tick
        /// steps.
        /// </summary>
        protected override void OnUpdatePerSixtyTick()
        {
            // 对角色造成伤害

            foreach (var poisonable in _poisonableList)
            {
                if (!poisonable.IsExist())
                {
                    _poisonableToRemove.Add(poisonable);
                }
            }

            foreach (var poisonable in _poisonableToRemove)
            {
                _poisonableList.Remove(poisonable);
            }

            _poisonableToRemove.Clear();


            // Checked once per pass and reused for every player character that CharacterService
            // finds by member type.
            bool poisonFogSystemUpdate = PoisonFogService.CheckCurrentLevelHasPoisonFog();
            foreach (var poisonable in _poisonableList)
            {
                bool shouldPoisoned = false;
                if (poisonable is PlayerCharacter playerCharacter)
                {
                    string currentLevelId = playerCharacter.CurrentLevelId;
                    // 主控角色 需要通过系统更新
                    if (CharacterService.GetByMemberType(playerCharacter.MemberType) != null)
                    {
                        shouldPoisoned = poisonFogSystemUpdate;
                    }
                    else
                    {
                        // Characters that CharacterService does not return by member type use
                        // their own level instead: they are poisoned when that level is not
                        // indoors and its weather is 超强沙尘.
                        shouldPoisoned = !LevelService.CheckIsInDoorLevel(currentLevelId)
                                         && WeatherService.GetLevelWeatherState(currentLevelId).weatherStateType ==
                                         WeatherStateType.超强沙尘;
                    }

                    if (shouldPoisoned)
                    {
                        // Apply mask effect
                        var equipmentItemReference = playerCharacter.GetEquipmentItemReference(EquipmentSlotType.Mask);
                        // Any equipped mask blocks poison and adds sixty ticks of wear. Each time
                        // the total passes 3600, the mask loses one endurance point: after 61
                        // passes the total is 3660, it drops to 60 and endurance falls by one. At
                        // zero endurance the mask is unequipped.
                        if (equipmentItemReference != ItemReference.Null)
                        {
                            shouldPoisoned = false;
                            Debug.Log($"FrameCount:{Time.frameCount}");
                            playerCharacter.maskAccumulatedTime += 60;
                            if (playerCharacter.maskAccumulatedTime > 3600)
                            {
                                playerCharacter.maskAccumulatedTime -= 3600;
                                equipmentItemReference.SetEndurance(equipmentItemReference.Endurance - 1);
                                if (equipmentItemReference.Endurance == 0)
                                {
                                    playerCharacter.SetEquipment(EquipmentSlotType.Mask, ItemReference.Null);
                                }  
                            }
                        }
                        else if (playerCharacter.Buffs.Any(x => x is AntiPoisonFogBuff))
                        {
                            // Without a mask, any AntiPoisonFogBuff also blocks poisoning, at no
                            // mask wear.
                            shouldPoisoned = false;
                        }
                    }
                }
                else
                {
                    // Poisonables that are not player characters follow the current level's fog
                    // state directly.
                    shouldPoisoned = PoisonFogService.CheckCurrentLevelHasPoisonFog();
                }

                // SetPoisoned is called only when the state changes, so a steady state causes no
                // repeated calls.
                bool lasState = poisonable.Poisoned;
                if (shouldPoisoned && !lasState)
                {
                    poisonable.SetPoisoned(true);
                }
                else if (!shouldPoisoned && lasState)
                {
                    poisonable.SetPoisoned(false);
                }
            }
        }

        protected override void OnUnload()
        {
            // The null-conditional calls let unload run even when OnLoad never created the source.
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
        }

        private void RegisterServiceImpl()
        {
            // These are static delegates, so the most recently loaded instance serves every
            // PoisonFogService call.
            PoisonFogService.CheckLocationHasPoisonFogImpl = CheckLocationHasPoisonFog;
            PoisonFogService.GetZombieSpecialDropInFogImpl = GetZombieSpecialDropInFog;
            PoisonFogService.RegisterPoisonableImpl = RegisterPoisonable;
            PoisonFogService.UnregisterPoisonableImpl = UnregisterPoisonable;
            PoisonFogService.RecordMainCharacterFogDamageImpl = RecordMainCharacterFogDamage;
        }


        /// <summary>
        /// False for an empty id, a missing world or an unknown location; otherwise true only when
        /// that location's weather is 超强沙尘.
        /// </summary>
        private bool CheckLocationHasPoisonFog(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                return false;
            }

            if (GameWorldBase.Instance == null)
            {
                return false;
            }

            if (GameWorldBase.Instance.locations.TryGetValue(locationId, out var worldLocation))
            {
                return worldLocation.weatherState.weatherStateType == WeatherStateType.超强沙尘;
            }

            return false;
        }

        private ItemInfo GetZombieSpecialDropInFog()
        {
            if (UnityEngine.Random.Range(0f, 1f) < dropProbability)
            {
                return ItemService.CreateItemInfo(zombieFogDrop.itemId, zombieFogDrop.count);
            }
            else
            {
                return ItemInfo.Null;
            }
        }


        private void RegisterPoisonable(IPoisonable poisonable)
        {
            // There is no duplicate check, so registering an object twice tracks it twice, and one
            // unregister removes only the first entry.
            _poisonableList.Add(poisonable);
        }

        private void UnregisterPoisonable(IPoisonable poisonable)
        {
            _poisonableList.Remove(poisonable);
        }

        private void RecordMainCharacterFogDamage(float damage)
        {
            // Adds truncated damage only while the total is below 200, so the achievement fires on
            // the crossing call: 190 plus 15.7 stores 205 and triggers it, and later calls change
            // nothing.
            int currentDamage = PublicSave.Instance.blackboard.GetInt("MainCharacterTotalFogDamage");
            if (currentDamage < 200)
            {
                currentDamage += (int)damage;
                PublicSave.Instance.blackboard.SetInt("MainCharacterTotalFogDamage", currentDamage);
                if (currentDamage >= 200)
                {
                    AchievementService.TriggerAchievement("Ach_Weather_PoisonFog_200Dmg");
                }
            }
        }
    }
}
