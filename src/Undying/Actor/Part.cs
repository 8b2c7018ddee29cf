/*
 * Defines a saved detachable part and the behaviour that lets a worker dismantle it with a tool.
 * Remove marks the actor removed, fires onRemoved and returns a new item built from partItem. The
 * tool id and endurance cost come from toolItem. Bind fires onBind after storing the actor, so
 * listeners can read the restored removed flag.
 */
using System;
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;
using Undying.Interaction;

namespace Undying.Actor
{
    [Serializable]
    public class Part : GameActor
    {
        /// <summary>
        /// Persisted, so a part taken off stays gone after reload.
        /// </summary>
        public bool removed = false;
    }

    public class PartBehaviour : MonoActorBehaviour<Part>, IInteractTarget, IPartObject, IProgressReader
    {
        [SerializeField]
        private string interactId = "InteractData_Dismantle_Plat_Grind";

        private List<string> InteractIdList = new List<string>()
        {
            "InteractData_Dismantle_Plat_Grind",
            "InteractData_Dismantle_Plat_Bullet",
        };
        
        [SerializeField]
        private ItemDescription partItem;
        [SerializeField]
        private ItemDescription toolItem;

        [SerializeField]
        private Transform anlingAnchor;
        
        [SerializeField]
        private Transform codyAnchor;

        [SerializeField]
        private UnityEvent onBind = new UnityEvent();
        
        [SerializeField]
        private UnityEvent onRemoved = new UnityEvent();

        private Part _part;

        /// <summary>
        /// Both Available and Removed dereference _part, so they hold only after Bind.
        /// </summary>
        public bool Available => gameObject.activeSelf && _part.removed == false;
        public float InteractDistance => 10f;
        public int Priority => 0;
        public string GetDialogTitle() => string.Empty;

        public Vector3 GetOperationTipPosition() => transform.position;

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        public float _Progress { get; set; }
        public bool Removed => _part.removed;
        public Transform AnlingAnchor => anlingAnchor;
        public Transform CodyAnchor => codyAnchor;
        /// <summary>
        /// Uses the tool description's Endurance value as the amount taken from the tool.
        /// </summary>
        public float ToolEnduranceCost => toolItem.Endurance;
        public string ToolItemId => toolItem.ItemId;
        public ItemInfo Remove()
        {
            _part.removed = true;
            onRemoved?.Invoke();
            // Each call returns a new item, so the caller must check Available or Removed first to
            // avoid repeated yields.
            return ItemService.CreateItemInfo(partItem.ItemId, partItem.Count, partItem.Endurance);
        }

        public string InteractId => interactId;
        public GameObject Entity => gameObject;

        public override void Bind(Part actor)
        {
            _part = actor;
            
            onBind?.Invoke();
        }

        public override Part Get_NewActor()
        {
            // Starts not removed, so a new part is always available once its GameObject is active.
            return new Part
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                
                removed = false
            };
        }
    }
}
