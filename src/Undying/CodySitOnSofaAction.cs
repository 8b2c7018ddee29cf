/*
 * Implements a GOAP action in which the partner sits on a nearby sofa. While no sofa is targeted,
 * FixedUpdate searches the surroundings on a cooldown, and IsUsable gates on the sofa's play
 * count, daily and three-hour limits, play window and the partner's wish. PrePerform starts the
 * sofa interaction and snaps the partner onto the anchor with navigation off, and Perform ends
 * when the animation stops or the Sofa_GameEnd event arrives. PostPerform and OnFailed restore
 * navigation, clear the target and apply an affection penalty when the game was not played.
 */
using System;
using System.Threading;
using Undying.Actors;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;
using SGoap;
using Object = UnityEngine.Object;

namespace Undying
{
    /// <summary>
    /// COdY坐在沙发上的AI行为
    /// </summary>
    public class CodySitOnSofaAction : AIBasicAction, IPerformingAction
    {
        /// <summary>
        /// 锚点位置
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                Transform anchorTrans = _sofaTarget.GetAnchor().transform;
                return (anchorTrans.position, anchorTrans.forward, 0.1f);
            }
        }


        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        /// <summary>
        /// 最远交互距离
        /// </summary>
        [SerializeField]
        private float searchRadius = 5f;

        [SerializeField]
        private CodyPartnerController cody;

        /// <summary>
        /// 动画播放器
        /// </summary>
        [SerializeField]
        private AnimationPlayer animationPlayer;

        /// <summary>
        /// 沙发的引用, 无目标的时候为null
        /// </summary>
        private SofaBehaviour _sofaTarget;

        /// <summary>
        /// COdY交互的Task
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private Cooldown _sitReCalculateCooldown;
        private Collider[] _overlapResults = new Collider[16];
        [SerializeField]
        private float playFailAffectionChange = -1f;

        private void Start()
        {
            _sitReCalculateCooldown = new Cooldown(5f);

            EventService.Register("Sofa_GameEnd", OnSofaGameEnd);

        }

        private void OnDestroy()
        {
            EventService.UnRegister("Sofa_GameEnd", OnSofaGameEnd);
        }

        private void FixedUpdate()
        {
            //寻找沙发
            if (_sofaTarget != null)
            {
                return;
            }

            if (!_sitReCalculateCooldown.OverTime(Time.fixedDeltaTime))
            {
                return;
            }
            
            FindSofa();
            //计时器到设定时间之后再重新进行冷却
            _sitReCalculateCooldown.EnterCooldown();
        }

        public override bool IsUsable()
        {
            if (_sofaTarget == null)
            {
                return false;
            }

            // At most two plays per sofa.
            if(_sofaTarget.HasPlayedCount >= 2)
            {
                return false;
            }
            
            if (_sofaTarget.InteractedToday)
            {
                return false;
            }

            if (CodyService.StayHome)
            {
                return false;
            }

            if (!_sofaTarget.gameObject.activeSelf)
            {
                return false;
            }

            // 60*60*3 is 10800 game seconds, so the sofa can be played again only three hours of
            // game time after its last play.
            if (TimeService.GetGameTotalSeconds() - _sofaTarget.LastPlayTime < 60 * 60 * 3)
            {
                return false;
            }

            if (!_sofaTarget.InPlayTime)
            {
                return false;
            }
            
            if (!cody.WantSofaPlay.Item1)
            {
                return false;
            }
                
            return base.IsUsable();
        }
        

        public override bool PrePerform()
        {
            // A new token is created per run and passed to the sofa, and _played is reset so an
            // earlier Sofa_GameEnd does not end this run.
            _tokenSource = new CancellationTokenSource();
            _sofaTarget.PartnerInteractStart(_tokenSource.Token);
            _played = false;
            // Navigation is off so the partner can be placed on the anchor directly; PostPerform
            // and OnFailed turn it back on.
            cody.NavmeshAgentEnable = false;
            cody.SetPosition(ActionAnchor.Item1);
            animationPlayer.Play(default, cody);

            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            // Either the animation ending or the game-end event finishes the action.
            if (!animationPlayer.Playing)
                return EActionStatus.Success;
            if (_played)
                return EActionStatus.Success;
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _sofaTarget.PartnerInteractFinish();
            animationPlayer.Stop();
            cody.NavmeshAgentEnable = true;
            _sofaTarget = null;
            // Ending without the game-end event counts as a failed play and applies
            // playFailAffectionChange (-1 by default) when the partner is a Cody.
            if (!_played)
            {
                if (CharacterService.GetPartnerPlayer() is ICody)
                {
                    CodyAffectionEventService.ChangeCodyAffection(playFailAffectionChange, CodyChangeAffectionInformType.Cody_PlayFail);
                }
            }
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            // Unlike PostPerform, a failure always applies the penalty.
            _sofaTarget.PartnerInteractInterrupt();
            animationPlayer.Stop();
            cody.NavmeshAgentEnable = true;
            _sofaTarget = null;
            if (CharacterService.GetPartnerPlayer() is ICody)
            {
                CodyAffectionEventService.ChangeCodyAffection(playFailAffectionChange, CodyChangeAffectionInformType.Cody_PlayFail);
            }
        }

        /// <summary>
        /// 寻找能坐的沙发
        /// </summary>
        /// <returns>true代表找到了沙发，false表示沙发未找到</returns>
        private bool FindSofa()
        {
            var searchDistance = searchRadius;
            // Uses a fixed buffer of 16 colliders on the actor layer, so hits beyond that are
            // ignored. TryGetComponent overwrites _sofaTarget with null on each miss, so it stays
            // null when no sofa is found.
            var hitCount = Physics.OverlapSphereNonAlloc(transform.position, searchDistance, _overlapResults, GameConstants.ACTOR_LAYER_MASK);
            _sofaTarget = null;
            for (int i = 0; i < hitCount; i++)
            {
                if (_overlapResults[i].TryGetComponent(out _sofaTarget))//如果找到沙发了，设为目标
                {
                    return true;
                }
            }

            return false;
        }

        private void OnSofaGameEnd(object[] args)
        {
            // Raised through EventService when the sofa game ends; marks the current run as
            // played.
            _played = true;
        }

        private bool _played;
    }
}
