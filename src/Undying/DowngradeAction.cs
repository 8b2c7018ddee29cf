/*
 * Plays a timeline for the partner while a PartnerCodyDowngradeCommand is running, then downgrades
 * that command's target. ActionAnchor and IsUsable read the partner's current command. PrePerform
 * caches the command, sends progress to the target when it is an IProgressReader, and scales
 * playback by the partner's action speed times the build speed scale. Perform copies the
 * animation's progress into that reader and succeeds once playback stops. PostPerform resets the
 * reader to -1, calls Downgrade and completes the command; OnFailed stops the animation and aborts
 * the command.
 */
using SGoap;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class DowngradeAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        private PartnerCodyDowngradeCommand _downgradeCommand;

        private IProgressReader _reader = null;

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                // The agent stands at the target's Anchor, or at Cody's transform when the anchor
                // is missing. With no downgrade command or no target it uses this component's
                // transform.
                if (CharacterService.GetPartnerPlayer().CurrentCommand is PartnerCodyDowngradeCommand downgradeCommand)
                {
                    if (downgradeCommand.Target is { } all)
                    {
                        if (all.Anchor == null)
                        {
                            var targetTransform = CharacterService.GetCody().GetTransform();
                            return (targetTransform.position, targetTransform.forward, 0.5f);
                        }
                        else
                        {
                            return (all.Anchor.position, all.Anchor.forward, 0.5f);
                        }
                    }
                }

                var posi = transform;
                return ( posi.position, posi.forward, 0.5f );
            }
        }

        public float MoveSpeed => 3.0f;

        public bool SetDestinationContinuously => false;

        public override bool IsUsable()
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (partner is null)
            {
                return false;
            }
            if (partner.CurrentCommand is not PartnerCodyDowngradeCommand cmd)
            {
                return false;
            }
            // Usable only while the partner's current command is a downgrade command that is still
            // running.
            return cmd.Running && base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            _downgradeCommand = partner.CurrentCommand as PartnerCodyDowngradeCommand;
            if (_downgradeCommand is not null)
            {
                _reader = _downgradeCommand.Target as IProgressReader;
            }
            animationPlayer.Play(default(System.Threading.CancellationToken), partner);
            // Example: an action speed rate of 1.2 and BuildSpeedScale of 1.5 play the timeline at
            // 1.8 times speed, so Perform reaches Success sooner.
            var speedScale = partner.GetActionSpeedRate() * CodyService.BuildSpeedScale;
            animationPlayer.SetSpeed(speedScale);
            if (_downgradeCommand == null)
            {
                Debug.LogError("_downgradeCommand is null");
            }
            if (_downgradeCommand.Target == null)
            {
                Debug.Log("_downgradeCommand.Target is null");
            }

            // The last sound argument is 1 on start and 0 on completion or failure; the first flag
            // is false only on failure.
            _downgradeCommand.Target.PlayUpgradeSound(true, partner.GetTransform().position,1);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            if (_reader is not null)
            {
                _reader._Progress = animationPlayer.GetProgress();
            }

            // The timeline's own playing state decides completion; no game-time check is made.
            return animationPlayer.Playing ? EActionStatus.Running : EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            
            if (_reader is not null)
            {
                _reader._Progress = -1;
            }
            // Downgrade runs before SetComplete. The cached command is cleared afterwards, so each
            // run needs PrePerform to set it again.
            _downgradeCommand.Target.Downgrade();

            _downgradeCommand.SetComplete();
            var partner = CharacterService.GetPartnerPlayer();
            _downgradeCommand.Target.PlayUpgradeSound(true, partner.GetTransform().position,0);
            _downgradeCommand = null;

            return base.PostPerform();
        }

        public override void OnFailed()
        {
            if (_reader is not null)
            {
                _reader._Progress = -1;
            }
            animationPlayer.Stop();
            _downgradeCommand.SetAborted();
            var partner = CharacterService.GetPartnerPlayer();
            _downgradeCommand.Target.PlayUpgradeSound(false,partner.GetTransform().position,0);
            _downgradeCommand = null;
        }
    }
}
