/*
 * Runs a fishing spot that regrows over time. FixedUpdate recomputes availability from the game
 * time since the last catch and plays the particle effect only while the spot is available.
 * PlayerFishingStart claims the spot for one player. PlayerFishingFinish stamps the time and
 * releases the spot, while PlayerFishingFail only releases it. GetOutput rolls a drop from the
 * rain table or the normal table, chosen by current weather.
 */
using System;
using UnityEngine;
using Undying;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying.Actor
{
    public class FishingSpotBehaviour : MonoActorBehaviour<FishingSpot>, IInteractTarget, IProgressReader
    {
        [Header("配置")]
        [SerializeField] private DropData dropdata;
        [SerializeField] private DropData rainingDropData;
        /// <summary>
        /// Regrowth time in hours, before the difficulty scale is applied.
        /// </summary>
        [SerializeField] private int timeSpan;
        [SerializeField] private string toolItemId;
        [SerializeField] private float costEndurance;

        [Header("引用")]
        [SerializeField] private Transform anchor;
        [SerializeField] private Vector3 forward;
        [SerializeField] private ParticleSystem particleSys;

        [Header("Debug")]
        [SerializeField] private bool DebugOn;

        private FishingSpot fishingSpot;
        /// <summary>
        /// The player currently fishing here. While it is set, Available is false.
        /// </summary>
        private IPlayer worker;

        public ItemInfo outputCache;

        public float _Progress { get; set; }
        
        public Transform Anchor => anchor;
        public Vector3 Forward => forward;
        public string ToolItemId => toolItemId;
        public float CostEndurance => costEndurance;

        private void FixedUpdate()
        {
            if (fishingSpot == null)
            {
                return;
            }

            // A lastTime of 0 means the spot was never fished, so it is available. Otherwise the
            // spot is available once the elapsed seconds reach timeSpan*3600 divided by the
            // difficulty scale. For example, a timeSpan of 6 with scale 2 needs 10800 seconds.
            fishingSpot.available = (fishingSpot.lastTime == 0 ||
                                      (TimeService.GetGameTotalSeconds() - fishingSpot.lastTime) >= timeSpan *
                                      3600 / DifficultyService.GetResourceRegrowthSpeedScale());

            if (fishingSpot.available)
            {
                if (!particleSys.isPlaying)
                {
                    particleSys.Play();
                }
            }
            else
            {
                if (particleSys.isPlaying)
                {
                    particleSys.Stop();
                }
            }
        }

        public void PlayerFishingStart(IPlayer player)
        {
            worker = player;
        }

        public void PlayerFishingFinish()
        {
            fishingSpot.lastTime = TimeService.GetGameTotalSeconds();
            worker = null;
            EventService.TriggerCodyFishingEvent();
        }

        public void PlayerFishingFail()
        {
            worker = null;
        }

        /// <summary>
        /// Makes two rolls. The first is checked against _dropChance. The second picks a cell by
        /// weight, after each chance is normalized by the total. For example, chances 1 and 3 give
        /// the ranges (0,0.25] and (0.25,1], so a roll of 0.6 picks the second cell. A failed first
        /// roll, or a second roll of exactly 0, returns ItemInfo.Null.
        /// </summary>
        public ItemInfo GetOutput()
        {
            var dropData = WeatherService.CheckCurrentLevelIsRaining() ? rainingDropData : dropdata;
            var totalDropRate = Random.Range(0f, 1f);
            if (totalDropRate <= dropData._dropChance)
            {
                float totalPercent = 0;
                foreach (var data in dropData._dropCells)
                {
                    totalPercent += data._chance;
                }

                float lastPercent = 0;
                var randomSeed = Random.Range(0f, 1f);
                foreach (var data in dropData._dropCells)
                {
                    var startPoint = lastPercent;
                    lastPercent += data._chance / totalPercent;
                    var endPoint = lastPercent;
                    if (startPoint < randomSeed && endPoint >= randomSeed)
                    {
                        var itemDesc = data.items;
                        return ItemService.CreateItemInfo(itemDesc.ItemId, itemDesc.Count);
                    }
                }
            }
            return ItemInfo.Null;
        }
        public override void Bind(FishingSpot actor)
        {
            fishingSpot = actor;
        }

        public override FishingSpot Get_NewActor()
        {
            return new FishingSpot
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                lastTime = 0
            };
        }

        /// <summary>
        /// DebugOn skips the regrowth check but not the occupancy check. FishingSpotAvailable
        /// leaves out occupancy entirely.
        /// </summary>
        public bool Available => worker == null && fishingSpot != null && (DebugOn || fishingSpot.available);
        public bool FishingSpotAvailable => fishingSpot != null && (DebugOn || fishingSpot.available);
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation("Interact_Fishing_Spot");
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
    }
}
