/*
 * Defines a saved pickable marker for a map location and the behaviour that puts it into the pick
 * and interact systems. The interact title comes from the location define that Start looks up
 * through the LocationItemAuthoring component on the same GameObject. Picking it raises the
 * onPicked UnityEvent instead of giving an item, because Item is ItemInfo.Null.
 */
using System;
using Undying.Item;
using UnityEngine;
using UnityEngine.Events;
using Undying.Interaction;

namespace Undying.Actor
{
    [Serializable]
    public class LocationItem : GameActor
    {
        /// <summary>
        /// Saved per actor and exposed through Picked.
        /// </summary>
        public bool picked = false;
    }
    
    public class LocationItemBehaviour: MonoActorBehaviour<LocationItem>, IInteractTarget, IPickable
    {
        [SerializeField]
        private PickAnimationType animationType;

        [SerializeField]
        private Transform anchor;

        [SerializeField]
        private UnityEvent onPicked;

        private LocationItem _locationItem;
        
        private string locationId;
        private string locationNameTerm;

        public override void Bind(LocationItem actor)
        {
            _locationItem = actor;

            Refresh();
        }

        public override LocationItem Get_NewActor()
        {
            return new LocationItem
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),

                picked = false,
            };
        }

        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;
        public string GetDialogTitle() => LanguageService.GetTranslation(locationNameTerm);

        public Vector3 GetOperationTipPosition() => transform.position;
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        /// <summary>
        /// Dereferences the bound actor, so it is valid only after Bind.
        /// </summary>
        public bool Picked => _locationItem.picked;
        public bool Picking { get; set; }
        public PickAnimationType AnimationType => animationType;
        /// <summary>
        /// Falls back to the object's own transform when no anchor is assigned.
        /// </summary>
        public Transform Anchor => anchor == null ? transform : anchor;
        public bool CanBePick => true;
        public bool ForceGoToAnchor => true;
        public GameObject Entity => gameObject;
        /// <summary>
        /// Every pick succeeds. Any effects come from the listeners wired to onPicked in the
        /// inspector.
        /// </summary>
        public bool OnPick(IWorker picker)
        {
            onPicked?.Invoke();
            Refresh();
            return true;
        }

        public ItemInfo Item => ItemInfo.Null;
        public string InteractId => "InteractData_Common_Pick";
        public bool CanBePickedByNpc => false;
        public void OnPickedByNpc()
        {
        }

        public bool AffectedBySymptom => true;

        private void Start()
        {
            // Needs a LocationItemAuthoring component on the same GameObject. Its LocationId
            // selects the define whose name term becomes the dialog title.
            var authoring = GetComponent<LocationItemAuthoring>();
            locationId = authoring.LocationId;

            var locationDefine = Service.GameLocationService.GetLocationDefineByLocationId(locationId);
            locationNameTerm = locationDefine.nameTerm;
        }

        private void Refresh()
        {
        }
    }
}
