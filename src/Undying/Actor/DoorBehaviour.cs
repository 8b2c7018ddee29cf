/*
 * Connects a saved FixableActor record to a door in the scene. It switches between the broken and
 * fixed models from the record's hasFixed flag, and it supplies the values that interaction,
 * study, repair and level travel read. Get_NewActor builds the first record and Bind stores the
 * record it is given, then redraws. OnFixed sets the flag and redraws. Bind must run before
 * HasFixed, OnFixed or RefreshModel, because each of them dereferences door. Removal reports as
 * not allowed, and OnRemoveFix does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Undying.Interaction;

namespace Undying.Actor
{
    public class DoorBehaviour : MonoActorBehaviour<FixableActor>, IInteractTarget, IStudyTarget, IProgressReader, IWorldMap, IFixableObjectBehaviour
    {
        /// <summary>
        /// The level and the spawn point this door leads to, exposed as TargetLevel and
        /// TargetSpawnPoint.
        /// </summary>
        [SerializeField] private string targetlevel = "Town";
        [SerializeField] private string targetSpawnPoint = "SpawnPoint_1";
        /// <summary>
        /// Repair cost as inspector item descriptions. The public ItemRequirement returns them as
        /// they are, and the IFixableObjectBehaviour view converts them to ItemMaterial.
        /// </summary>
        [SerializeField] private ItemDescription[] itemRequipment = default;
        [SerializeField] private string fixInteractId = "InteractData_Repair_FrontDoor";
        private List<string> FixInteractIdList = new List<string> { "InteractData_Repair_FrontDoor", "InteractData_Repair_BackDoor" };

        [SerializeField] private Transform anchor;
        [SerializeField] private GameObject brokenState;
        [SerializeField] private GameObject fixedState;
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private bool initFixed = false;
        [SerializeField] private SpawnPoint spawnPoint;

        private FixableActor door;

        public Transform StudyAnchor => studyAnchor;
        public GameObject GameObject => gameObject;
        public InteractCategory StudyType => InteractCategory.Arrange;
        public bool NeedCheckLeaveCondition => false;
        public string TargetLevel => targetlevel;
        public string TargetSpawnPoint => targetSpawnPoint;
        /// <summary>
        /// Returns "SpawnPoint_1" when no SpawnPoint is assigned. Unity's implicit bool test also
        /// treats a destroyed component as missing.
        /// </summary>
        public string SpawnPointId => spawnPoint ? spawnPoint.Id : "SpawnPoint_1";

        public override void Bind(FixableActor actor)
        {
            door = actor;
            RefreshModel();
        }

        /// <summary>
        /// Only a new actor takes initFixed; after that the saved state is used.
        /// </summary>
        public override FixableActor Get_NewActor()
        {
            return new FixableActor { ActorIdHash = GetActorId(), SerializeIdBytes = GetSerializedId(), hasFixed = initFixed };
        }

        /// <summary>
        /// Activates exactly one of the two state models according to hasFixed. A model left
        /// unassigned is skipped, so a door with only a fixed model shows nothing while broken.
        /// </summary>
        private void RefreshModel()
        {
            if (door.hasFixed)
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
        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Succeeds only when this behaviour itself implements T. For example,
        /// TryCast&lt;IWorldMap&gt; returns true with this instance, and an unrelated interface
        /// gives false with a null target.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            if (this is T cast)
            {
                target = cast;
                return true;
            }

            return false;
        }

        public bool HasFixed => door.HasFixed;

        /// <summary>
        /// Uses the door's own transform when no anchor is assigned.
        /// </summary>
        public Transform Anchor
        {
            get
            {
                if (anchor != null)
                {
                    return anchor;
                }

                return transform;
            }
        }

        public ItemDescription[] ItemRequirement => itemRequipment;
        public string FixInteractId => fixInteractId;

        public string RemoveFixInteractId => "InteractData_Demolish_Door";

        /// <summary>
        /// Only sets the flag and redraws. Item costs are not handled in this method.
        /// </summary>
        public void OnFixed()
        {
            door.hasFixed = true;
            RefreshModel();
        }

        public bool CanRemoveFix => false;
        public ItemDescription[] RemoveFixOutput => null;

        public void OnRemoveFix()
        {
        }

        public string GetDescription()
        {
            return Language.GetTheTranslation("UI/FixDoorDes");
        }

        public float _Progress { get; set; }

        /// <summary>
        /// Explicit interface version. It maps each description to an ItemMaterial with the same id
        /// and count, so callers through IFixableObjectBehaviour get materials while the public
        /// property returns the raw descriptions.
        /// </summary>
        ItemMaterial[] IFixableObjectBehaviour.ItemRequirement =>
            itemRequipment.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();
        /// <summary>
        /// Through the interface, removal yields an empty array, while the public RemoveFixOutput
        /// returns null.
        /// </summary>
        ItemMaterial[] IFixableObjectBehaviour.RemoveFixOutput => Array.Empty<ItemMaterial>();
        public bool GetFixInteractNameTermByInteractId => true;
        public string FixInteractNameTerm => string.Empty;
        public bool PopupWindow => false;
    }

}
