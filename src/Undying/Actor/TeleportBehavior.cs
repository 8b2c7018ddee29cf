/*
 * Pairs teleport points. Each point saves whether it is active, and an active point sends both
 * characters to its target's anchors behind a screen fade. A teleport is refused while a partner
 * exists and the shared distance between the two characters exceeds 5; a left-behind bubble shows
 * instead. After a non-pipe teleport the used point switches itself off and its target on, handing
 * activity across. Pipe points stay active and play a vent sound.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Saved state of a teleport point: whether it is active.
    /// </summary>
    [System.Serializable]
    public class TeleportPointSave : GameActor
    {
        public bool active;
    }
    public class TeleportBehavior : MonoActorBehaviour<TeleportPointSave>, IInteractTarget
    {
        /// <summary>
        /// Destination point; SetTargetTeleportPoint can change it at runtime.
        /// </summary>
        [SerializeField] private TeleportBehavior TeleportTo;

        [SerializeField] private GameObject ModelTrans;

        [Header("PlayerAnchor")]
        public Transform anchor_Main;
        public Transform anchor_Partner;
        
        [Header("Default Active")]
        [SerializeField] bool _defaultActive;

        [SerializeField] public bool _isPipe;

        [SerializeField] public string _interactTerm;
        
        [Header("Save")]
        private TeleportPointSave teleportPoint;

        /// <summary>
        /// Distance between the two characters, read from a shared Unity Atoms variable rather than
        /// measured here.
        /// </summary>
        [SerializeField] FloatVariable _anlingCodyDistance;
        
        /// <summary>
        /// 传送点生效
        /// </summary>
        /// <param name="enable"></param>
        public void EnableTeleportPoint(bool enable)
        {
            // The saved flag and model visibility change together, so a hidden model marks an
            // inactive point.
            teleportPoint.active = enable;
            ModelTrans.SetActive(enable);
        }

        public void OnTeleport()
        {
            // 如果安凌和可达不在一起不让传送
            if (CharacterService.PartnerExist)
            {
                if (_anlingCodyDistance.Value > 5f)
                {
                    DialogueService.ShowLeftMemberBehindBubble(CharacterService.GetMainPlayer().GetMemberType());
                    return;
                }
            }
            
            // The move itself happens in Teleport, which is handed to the transition as a
            // delegate.
            Screen_Transition.Instance.EnterDark("", Teleport, 0.5f, 1f);

            if (_isPipe)
            {
                SoundService.PlaySFX2D("event:/SFXV2/Environment/HauntedHouseTricks/VentTeleport");
            }
        }

        /// <summary>
        /// 设定目标传送点
        /// </summary>
        /// <param name="target"></param>
        public void SetTargetTeleportPoint(TeleportBehavior target)
        {
            TeleportTo = target;
        }

        void Teleport()
        {
            CharacterService.GetMainPlayer().SetPosition(TeleportTo.anchor_Main.position);
            // The partner is moved only when one exists.
            var partner = CharacterService.GetPartnerPlayer();
            if (partner != null)
                partner.SetPosition(TeleportTo.anchor_Partner.position);
            Screen_Transition.Instance.ExitDark(0.5f,null);
            
            
            // A non-pipe point turns itself off and its destination on.
            if (_isPipe == false)
            {
                EnableTeleportPoint(false);
                TeleportTo.EnableTeleportPoint(true);
            }
        }
        
        public override void Bind(TeleportPointSave actor)
        {
            teleportPoint = actor;
            // Model visibility follows the saved flag on bind.
            ModelTrans.SetActive(teleportPoint.active);
        }
        public override TeleportPointSave Get_NewActor()
        {
            return new TeleportPointSave()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                active = _defaultActive
            };
        }

        public bool Available
        {
            get
            {
                // Unbound points are not available for interaction.
                if (teleportPoint == null)
                {
                    return false;
                }
                return teleportPoint.active;
            }
        }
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

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
    }
}
