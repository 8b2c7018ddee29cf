/*
 * General repairable object, such as a door or a window, bound to a FixableActor record. Bind
 * copies the inspector settings into the record and shows the matching broken or fixed model.
 * OnFixed and OnRemoveFix flip hasFixed and redraw, and OnFixed also fires the onFixed event. A
 * "RefreshFacilities" event, registered in Start and removed in OnDestroy, redraws from the record
 * so that changes made outside this behaviour appear.
 */
using System;
using System.Collections.Generic;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Undying;

using System.Linq;
using Random = UnityEngine.Random;

namespace Undying.Actor
{
    public class FixableObjectBehaviour : MonoActorBehaviour<FixableActor>, IInteractTarget, IFixableObjectBehaviour, IStudyTarget, IProgressReader
    {
        [SerializeField] private string brokenTitleTerm = string.Empty;
        [SerializeField] private string fixedTitleTerm = string.Empty;
        [SerializeField] private float weight = 1;

        [SerializeField] private bool canRemoveFix = true;
        [SerializeField] private string fixInteractId = "InteractData_Repair_FrontDoor";
        private List<string> FixInteractIdList = new List<string> 
            {"InteractData_Repair_FrontDoor", "InteractData_Repair_BackDoor", "InteractData_Repair_Window"};
        [SerializeField] private string removeFixInteractId = "InteractData_Demolish_Window";
        
        private List<string> RemoveFixInteractIdList = new List<string>
            {"InteractData_Demolish_Window", "InteractData_Demolish_Door"};
        
        [SerializeField] private GameObject brokenState;
        [SerializeField] private GameObject fixedState;
        [SerializeField] private Transform anchor;
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private ItemDescription[] itemRequipment;
        [SerializeField] private ItemDescription[] removeFixOutput;
        [SerializeField] private FixableObjectType fixableObjectType;
        [SerializeField] private bool initFixed;
        [SerializeField] private UnityEvent onFixed;

        private FixableActor _fixableActor;


        public Transform StudyAnchor => studyAnchor;
        public GameObject GameObject => gameObject;

        public bool AnlingCanFix => true;

        public InteractCategory StudyType => InteractCategory.Arrange;

        /// <summary>
        /// Copies type, weight, position, return materials and name term on every bind, so scene
        /// settings replace the saved values. The name term is worked out only here, which means it
        /// reflects the fixed state at bind time and does not change on later repairs.
        /// </summary>
        public override void Bind(FixableActor actor)
        {
            _fixableActor = actor;
            _fixableActor.fixableObjectType = fixableObjectType;
            _fixableActor.weight = weight;
            // Takes the record's position from the anchor, which falls back to the object's own
            // transform.
            _fixableActor.Position = Anchor != null ? Anchor.position : transform.position;
            _fixableActor.returnMaterialsWhenBroken =
                removeFixOutput.Select(x => ItemService.CreateItemInfo(x.ItemId, x.Count)).ToArray();
            _fixableActor.facilityNameTerm = FacilityNameTerm;
            RefreshModel();
        }

        public override FixableActor Get_NewActor()
        {
            return new FixableActor
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                fixableObjectType = fixableObjectType,
                hasFixed = initFixed
            };
        }

        /// <summary>
        /// False before binding. A broken object is always interactable so it can be repaired. A
        /// fixed one is interactable only when removal is allowed.
        /// </summary>
        public bool Available
        {
            get
            {
                if (_fixableActor == null) return false;

                return !Fixed || CanRemoveFix;
            }
        }

        public float InteractDistance => 10;
        public int Priority => 0;
        /// <summary>
        /// Before binding, HasFixed reads false, so the broken term is used.
        /// </summary>
        private string FacilityNameTerm => !HasFixed ? BrokenTitleTerm : fixedTitleTerm;

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation(FacilityNameTerm);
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

        /// <summary>
        /// Returns false before Bind, whereas Fixed below reads the record directly.
        /// </summary>
        public bool HasFixed
        {
            get
            {
                if (_fixableActor == null) return false;

                return _fixableActor.HasFixed;
            }
        }

        public Transform Anchor => anchor == null ? transform : anchor;

        /// <summary>
        /// Each read builds a new material array from the serialized descriptions, and
        /// RemoveFixOutput does the same.
        /// </summary>
        public ItemMaterial[] ItemRequirement =>
            itemRequipment.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();

        public string FixInteractId => fixInteractId;
        public string RemoveFixInteractId => removeFixInteractId;
        public void OnFixed()
        {
            _fixableActor.hasFixed = true;
            RefreshModel();
            onFixed?.Invoke();
        }

        public bool CanRemoveFix => canRemoveFix;

        public ItemMaterial[] RemoveFixOutput =>
            removeFixOutput.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();

        public void OnRemoveFix()
        {
            _fixableActor.hasFixed = false;
            RefreshModel();
        }

        public bool GetFixInteractNameTermByInteractId => true;

        public string FixInteractNameTerm => string.Empty;

        public bool PopupWindow => false;

        /// <summary>
        /// Gives the door or window description by type, and an empty string for any other type.
        /// </summary>
        public string GetDescription()
        {
            if (fixableObjectType == FixableObjectType.Door)
            {
                return Language.GetTheTranslation("UI/FixDoorDes");
            }
            else if (fixableObjectType == FixableObjectType.Window)
            {
                return Language.GetTheTranslation("UI/FixWindowDes");
            }

            return "";
        }

        public float _Progress { get; set; }
        public bool Fixed => _fixableActor.hasFixed;

        public string BrokenTitleTerm => brokenTitleTerm;

        private void Start()
        {
            EventService.Register("RefreshFacilities", OnRefreshDefense);
        }

        private void OnDestroy()
        {
            EventService.UnRegister("RefreshFacilities", OnRefreshDefense);
        }

        private void RefreshModel()
        {
            if (_fixableActor.hasFixed)
            {
                if (fixedState != null)
                {
                    fixedState.SetActive(true);
                }

                if (brokenState != null)
                {
                    brokenState?.SetActive(false);
                }
            }
            else
            {
                if (fixedState != null)
                {
                    fixedState?.SetActive(false);
                }

                if (brokenState != null)
                {
                    brokenState?.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Redraws whenever "RefreshFacilities" fires, which picks up flags changed through the
        /// record, such as by Break.
        /// </summary>
        private void OnRefreshDefense(object[] args)
        {
            RefreshModel();
        }
    }
}
