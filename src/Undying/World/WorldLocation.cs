/*
 * Holds the saved state of map locations and of levels. A WorldLocation keeps weather, poison-fog
 * timing, a dungeon refresh timer and two resource flag maps. A Level keeps its actors keyed by a
 * Guid built from each actor's serialized id bytes, and tracks whether the player has reached it.
 * On the first arrival it triggers a key-info event with the owning location id. Level.Clone makes
 * an independent copy through Odin binary serialization.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.Service;
using Undying.Weather;
using UnityEngine;
using Random = System.Random;

namespace Undying.World
{
    [Serializable]
    public class WorldLocation
    {
        public string locationId;
        public WeatherState weatherState;

        public bool hasPoisonFog;
        public uint poisonFogStartTimeStamp;
        public uint poisonFogDuration;
        public int dungeonRefreshRemainTime;
        
        [SerializeField] Dictionary<ResourceType, bool> _newResourceMarkDic;
        [SerializeField] Dictionary<ResourceType, bool> _lastResourceStateDic;
        
        
        /// <summary>
        /// Both maps are created on first read, so a save that stored null still yields an empty
        /// dictionary.
        /// </summary>
        public Dictionary<ResourceType, bool> ResourceRedPointMarkDic =>
            _newResourceMarkDic ?? (_newResourceMarkDic = new Dictionary<ResourceType, bool>());
        
        public Dictionary<ResourceType, bool> LastResourceStateDic =>
            _lastResourceStateDic ?? (_lastResourceStateDic = new Dictionary<ResourceType, bool>());
        
        
    }

    [Serializable]
    public class Level : ILevel
    {
        [SerializeField] bool reached;

        /// <summary>
        /// The event fires only on the false-to-true transition. It is sent before the field is
        /// updated. Setting true again, or setting false, triggers nothing.
        /// </summary>
        public bool Reached
        {
            get => reached;
            set
            {
                if (!reached && value)
                {
                    string locationId = GameLocationService.GetLocationIdByLevelId(levelId);
                    EventService.Trigger("KeyInfo_CheckFirstArrivedLoaction",locationId);
                }

                reached = value;
            }
        }
        
        /// <summary>
        /// Lets data saved under the old name "LevelId" load into levelId.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("LevelId")]
        public string   levelId;
        
        
        public Dictionary<Guid, IActor> actorMap = new Dictionary<Guid, IActor>();

        public float levelThemeProgress = -1;

        /// <summary>
        /// Recreates the map if deserialization left it null.
        /// </summary>
        public Dictionary<Guid, IActor> Actors
        {
            get
            {
                if (actorMap == null)
                {
                    actorMap = new Dictionary<Guid, IActor>();
                }
                return actorMap;
            }
        }
        
        public string GetLevelId()
        {
            return levelId;
        }

        /// <summary>
        /// Indexes directly, so an unknown Guid throws KeyNotFoundException; check HasActor first.
        /// </summary>
        public IActor GetActor(Guid serializeId)
        {
            return Actors[serializeId];
        }
        
        public bool HasActor(Guid serializeId)
        {
            return Actors.ContainsKey(serializeId);
        }
        
        /// <summary>
        /// new Guid(byte[]) requires exactly 16 bytes. An all-zero id is rejected with a warning. A
        /// Guid already present is logged and the existing actor kept.
        /// </summary>
        public void AddActor(IActor actor)
        {
            var actorId = actor.GetActorId();
            var serializedId = actor.GetSerializedId();
            var serializeId = new Guid(serializedId);
            if (serializeId == Guid.Empty)
            {
                Debug.LogWarning($"serializeId位Empty");
                return;
            }
            if (Actors.ContainsKey(serializeId))
            {
                Debug.Log($"Level:{levelId} 已经存在 Actor:{actorId},SerializeId:{serializedId}");
                return;
            }
            Actors.Add(serializeId,actor);
        }
        
        //遍历所有对象
        public void ForEach(Action<IActor> foreachFunc)
        {
            // Reads actorMap directly, so a null map is skipped without being created. The
            // callback must not add or remove actors, because changing a Dictionary while
            // enumerating it throws.
            if (actorMap == null)
            {
                return;
            }
            foreach (var kv in actorMap)
            {
                foreachFunc.Invoke(kv.Value);
            }
        }

        public Level Clone()
        {
            // A full binary round trip returns a level whose actor map does not share entries with
            // this one.
            var bytes = Sirenix.Serialization.SerializationUtility.SerializeValue(this, Sirenix.Serialization.DataFormat.Binary);
            return Sirenix.Serialization.SerializationUtility.DeserializeValue<Level>(bytes, Sirenix.Serialization.DataFormat.Binary);
        }
    }
}
