/*
 * Chooses and runs one dungeon event director among this object's children. On Awake it registers
 * itself as Instance, deactivates every child DungeonEventDirector, and selects the one whose
 * event matches the static currentDungeonEvent. If no event was set, it falls back to the first
 * director or a specific one according to fallbackEvent, then records that director's event. The
 * chosen director is activated, and Start runs it once the game state reaches Normal. Because
 * currentDungeonEvent is static, a SetAsCurrentEvent call made before this Awake decides the
 * selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class DungeonEventManager : MonoBehaviour
    {
        public static DungeonEventManager Instance;

        [SerializeField] private FallbackEventType fallbackEvent;
        [SerializeField] private DungeonEventDirector specificEvent;
        /// <summary>
        /// Static, so it outlives this component. Awake reads it to choose a director and writes it
        /// when a fallback director is used.
        /// </summary>
        public static DungeonEventBase currentDungeonEvent = null;
        [HideInInspector] public DungeonEventDirector currentEventDirector;
        private GameObject eventToAdd;
        private List<DungeonEventDirector> directors = new List<DungeonEventDirector>(); // 存储找到的所有DungeonEventDirector
        public DungeonEventBase CurrentEvent => currentEventDirector ? currentEventDirector.dungeonEvent : null;

        public enum FallbackEventType
        {
            None,
            FirstEvent,
            SpecificEvent
        }

        /// <summary>
        /// Clones eventToAdd under this transform, keeps the prefab's name instead of Unity's
        /// "(Clone)" suffix, and leaves the clone inactive. Does nothing when eventToAdd is null.
        /// </summary>
        private void AddEvent()
        {
            if (eventToAdd == null) return;
            var eventObj = Instantiate(eventToAdd, transform);
            eventObj.name = eventToAdd.name;
            eventObj.SetActive(false);
        }

        private void Awake()
        {
            Instance = this;
            currentEventDirector = null;
            directors.Clear();

            //初始化时候，先找到所有Event
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent<DungeonEventDirector>(out var director))
                {
                    // Every director starts inactive, so only the one selected below is switched
                    // on.
                    if (director.gameObject.activeSelf)
                    {
                        director.gameObject.SetActive(false);
                    }

                    directors.Add(director);

                    //找到匹配currentDungeonEvent的Director
                    if (currentDungeonEvent != null && director.dungeonEvent == currentDungeonEvent)
                    {
                        currentEventDirector = director;
                    }
                }
            }

            // If currentDungeonEvent was set but no child director matches it, no fallback is
            // tried and no event runs.
            if (currentDungeonEvent == null)
            {
                switch (fallbackEvent)
                {
                    case FallbackEventType.FirstEvent:
                        // FirstOrDefault gives null when there are no child directors, leaving
                        // nothing to activate or start.
                        currentEventDirector = directors.FirstOrDefault();
                        break;
                    case FallbackEventType.SpecificEvent:
                        currentEventDirector = specificEvent;
                        break;
                }

                if (currentEventDirector != null)
                {
                    currentDungeonEvent = currentEventDirector.dungeonEvent;
                }
            }

            if (currentEventDirector)
            {
                currentEventDirector.gameObject.SetActive(true);
            }

            // Resets the shared NPC loot budget to -1, so the next loot distribution in this scene
            // reloads it from config.
            DungeonEventService.RefreshEventNpcLootCount_Left();
        }

        private IEnumerator Start()
        {
            // WaitUntil rechecks each frame until the game state enum reaches Normal or later;
            // only then does the selected director start.
            yield return new WaitUntil(() => GameStateService.CurrentGameState >= GameState.Normal);
            if (currentEventDirector != null) StartEvent(currentEventDirector);
        }


        public void StartEvent(DungeonEventDirector director)
        {
            director.StartEvent();
        }

        public static void SetAsCurrentEvent(DungeonEventBase dungeonEvent)
        {
            currentDungeonEvent = dungeonEvent;
        }
    }
}
