/*
 * GOAP action that makes the partner struggle while held by a catcher. It is usable only while the
 * partner has a CatchContext. PrePerform starts a looping struggle animation. While struggling,
 * Perform watches the catch. If the catch is released, the action succeeds at once. If a zombie
 * catch starts exiting, the fail animation plays, and the action fails when it ends. An external
 * StruggleSuccess call switches to the break-free animation and sets Pushed. Later,
 * OnAnimationPushEvent uses Pushed to push a zombie catcher that accepts pushes.
 */
using DG.Tweening;
using SF;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class StruggleAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
    {
        [SerializeField]
        private AnimationPlayer struggleAnimationPlayer;

        [SerializeField]
        private AnimationPlayer struggleFreeAnimationPlayer;

        [SerializeField]
        private AnimationPlayer failingToStruggleFreeAnimationPlayer;

        /// <summary>
        /// Reset in PrePerform and set only by StruggleSuccess. It gates OnAnimationPushEvent, so
        /// the catcher is pushed only after a successful struggle.
        /// </summary>
        public bool Pushed { get; private set; }
        private ObstacleAvoidanceAgent _avoidanceAgent;
        private StruggleState _state;
        private ICatcher _catcher;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            this._avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            var partner = CharacterService.GetPartnerPlayer(); 
            // A partner that is not an ICatcherTarget yields null here, so the action is unusable.
            if ((partner as ICatcherTarget)?.CatchContext == null)
                return false;
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            if (partner is ICatcherTarget catcherTarget)
            {
                _catcher = catcherTarget.CatchContext.Catcher;
            }
            _state = StruggleState.Struggle;
            Pushed = false;
            struggleAnimationPlayer.Play(default, partner);
            struggleAnimationPlayer.GetComponent<TimelineLooper>().StartLoop();
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            var partner = CharacterService.GetPartnerPlayer() as ICatcherTarget;
            if (partner != null)
            {
                // A released catch ends the action as Success from any state, even during the fail
                // animation.
                if (partner.CatchContext == null)
                    return SGoap.EActionStatus.Success;
                if (_state == StruggleState.Struggle)
                {
                    // Checked only in the Struggle state, because OnBePushedByZombie moves the
                    // state to StruggleFail. That keeps the fail animation from restarting every
                    // tick.
                    if (partner.CatchContext is ZombieCatchContext zombieCatchContext && zombieCatchContext.Exiting)
                    {
                        OnBePushedByZombie();
                    }
                }
            }

            // Struggle runs until an outside event changes the state. Each end state reports its
            // result only after its own animation has stopped playing.
            switch (_state)
            {
                case StruggleState.Struggle:
                    return SGoap.EActionStatus.Running;
                case StruggleState.StruggleFail:
                    if (!failingToStruggleFreeAnimationPlayer.Playing)
                    {
                        return SGoap.EActionStatus.Failed;
                    }
                    return SGoap.EActionStatus.Running;
                case StruggleState.StruggleSuccess:
                    if (!struggleFreeAnimationPlayer.Playing)
                    {
                        return SGoap.EActionStatus.Success;
                    }
                    return SGoap.EActionStatus.Running;
            }

            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            struggleAnimationPlayer.Stop();
            // Stopping the loop is asynchronous and not awaited, so Stop and StopLoop may finish
            // after this method returns.
            struggleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
            struggleFreeAnimationPlayer.Stop();
            failingToStruggleFreeAnimationPlayer.Stop();
            return base.PostPerform();
        }

        /// <summary>
        /// Repeats the PostPerform cleanup, so all three animation players are stopped whichever
        /// way the action ends.
        /// </summary>
        public override void OnFailed()
        {
            struggleAnimationPlayer.Stop();
            struggleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
            struggleFreeAnimationPlayer.Stop();
            failingToStruggleFreeAnimationPlayer.Stop();
            base.OnFailed();
        }

        /// <summary>
        /// Called from outside the GOAP loop. After this, Perform returns Success once the
        /// break-free animation stops.
        /// </summary>
        public void StruggleSuccess()
        {
            struggleAnimationPlayer.Stop();
            struggleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
            IPartner partner = CharacterService.GetPartnerPlayer();
            _state = StruggleState.StruggleSuccess;
            Pushed = true;
            struggleFreeAnimationPlayer.Play(default, partner);
        }

        public void OnBePushedByZombie()
        {
            struggleAnimationPlayer.Stop();
            struggleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
            IPartner partner = CharacterService.GetPartnerPlayer();
            _state = StruggleState.StruggleFail;
            failingToStruggleFreeAnimationPlayer.Play(default, partner);
        }

        public void OnAnimationPushEvent()
        {
            var partner = CharacterService.GetPartnerPlayer() as ICatcherTarget;
            if (partner != null)
            {
                // Requires Pushed, so a push event fired during the fail animation, or before a
                // successful struggle, does nothing.
                if (partner.CatchContext is ZombieCatchContext zombieCatchContext && Pushed)
                {
                    if (zombieCatchContext.Catcher is IPushTarget pushTarget)
                    {
                        pushTarget.OnBePushed();
                    }
                }
            }
        }
    }
}
