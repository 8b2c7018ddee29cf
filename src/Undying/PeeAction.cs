/*
 * Has the partner water a plant platform chosen through RequestPeePlantPlatform. The platform's
 * Anchor transform is the spot the move action walks to, and the action stays usable only while a
 * platform is set. A timeline plays on the partner until it stops; on success the platform gets
 * its water and the Thirsty attribute drops by 3. Both success and failure clear the target.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using SGoap;
using Sirenix.OdinInspector;
using Undying.Animal;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class PeeAction : AIBasicAction, IPerformingAction, IWorkAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        
        /// <summary>
        /// Null while no platform is requested.
        /// </summary>
        public GameObject TargetGameObject => _targetPlantPlatform?.Entity;
        
        private IPlantPlatformBehaviour _targetPlantPlatform;
        
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                // With no target, the anchor falls back to this component's own position and
                // facing.
                if (_targetPlantPlatform == null)
                {
                    Transform tr = transform;
                    return (tr.position, tr.forward, 0.5f);
                }

                Transform anchorTransform = _targetPlantPlatform.Anchor;
                
                return (anchorTransform.position, anchorTransform.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;
        
        public override bool IsUsable()
        {
            if (_targetPlantPlatform == null)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            animationPlayer.Play(CancellationToken.None, partner);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }
            
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            animationPlayer.Stop();
            // Adds one more than the platform reports it needs. For example, a need of 2 adds 3.
            _targetPlantPlatform.AddWater(_targetPlantPlatform.GetNeedWaterCount() + 1); //确保浇水刚好
            
            //每次浇水减3点口渴值
            CodyService.AddAttributeValue("Thirsty", -3);
            
            _targetPlantPlatform = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            animationPlayer.Stop();
            _targetPlantPlatform = null;
            base.OnFailed();
        }

        /// <summary>
        /// Replaces any earlier target; IsUsable turns true once this is set.
        /// </summary>
        public void RequestPeePlantPlatform(IPlantPlatformBehaviour platform)
        {
            _targetPlantPlatform = platform;
        }
    }
}
