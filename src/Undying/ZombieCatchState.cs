/*
 * Holds a target in a zombie's grip, biting it until the catch ends. Setup supplies the target and
 * catch data before entry. Entry plays the catch loop, zeroes toughness and weapon armor, clears
 * locomotion and turns the zombie and the target toward each other. OnLogic drives a small stage
 * machine against the character's ZombieCatchContext. In the loop, a timeout leads to the
 * escape-failed sequence, where the zombie pushes the target away and ends the catch. A finished
 * QTE leads to escape success, which waits for the context to disappear. CanExit releases the
 * state only at Finished.
 */
using SF;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class ZombieCatchState : GeneralState
    {
        private enum CatchState
        {
            /// <summary>
            /// None holds only before the first entry, which sets CatchLoop.
            /// </summary>
            None,
            CatchLoop,
            PlayerEscapeFail,
            PlayerEscapeSuccess,
            Finished
        }

        [SerializeField]
        private ZombieEnemyController character;
        private EnemyCatchData _enemyCatchData;
        private ICatcherTarget target;
        /// <summary>
        /// Seconds until the next bite; it starts at 1, so the first bite lands about a second
        /// after entry.
        /// </summary>
        private float timerCatch_Bite;
        private CatchState _currentCatchState;
        /// <summary>
        /// Ensures the push fires once per failed escape; ChangeCatchState clears it on entering
        /// that stage.
        /// </summary>
        private bool pushed;

        public void Setup(ICatcherTarget catcherTarget, EnemyCatchData catchData)
        {
            target = catcherTarget;
            _enemyCatchData = catchData;
        }
        
        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            
            PlayAnimationFade(_enemyCatchData._userLoopAnimId, 0.1f);
            character.ToughValue = 0;
            character.WeaponArmor = 0;
            character.Locomotion.ClearLocomotionActions();
            character.Locomotion.StartRotYTo(target.Position, true);
            
            // The signed angle is measured around the zombie's up axis between the enemy root's
            // forward and the target's forward, and the next line turns it into the target's yaw.
            // For example, angle 30 with target yaw 90 gives 180 − 30 + 90 = 240.
            float angle = Vector3.SignedAngle(character.GetComponentInParent<Enemy>().transform.forward, target.Entity.transform.forward, character.CacheTransform.up);
            angle = 180f - angle + target.Entity.transform.localEulerAngles.y;
            target.Entity.transform.localEulerAngles = new Vector3(0f, angle, 0f);
            
            timerCatch_Bite = 1f;

            this._currentCatchState = CatchState.CatchLoop;
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            // The context is read fresh each tick; null means the catch is already over.
            var catchContext = character.CatchContext as ZombieCatchContext;
            switch (_currentCatchState)
            {
                case CatchState.CatchLoop:
                    {
                        if (catchContext == null)
                        {
                            // A vanished context during the loop finishes at once, with no escape
                            // sequence.
                            this.ChangeCatchState(CatchState.Finished);
                            return;
                        }
                        else if (!catchContext.Exiting)
                        {
                            // Timeout and QTE are checked only while the context is not exiting;
                            // either way, biting continues below.
                            if (catchContext.OverTime)
                            {
                                this.ChangeCatchState(CatchState.PlayerEscapeFail);
                                return;
                            }
                            else if (catchContext.QteFinished)
                            {
                                // Success is handled below: the catch finishes once the
                                // player's push has ended it.
                                this.ChangeCatchState(CatchState.PlayerEscapeSuccess);
                                return;
                            }
                        }
                        
                        // Overshoot is discarded; for example, 0.02 s left with a 0.05 s tick
                        // reaches −0.03, bites, and resets to exactly 1.
                        this.timerCatch_Bite -= character.DeltaTime;
                        if (this.timerCatch_Bite <= 0)
                        {
                            // Damage is the catch data's BaseAtk times the ZombieService
                            // multiplier, coming from the zombie's position.
                            AttackDamage attackDamage = new AttackDamage(character, character.transform.position, _enemyCatchData.BaseAtk * ZombieService.GetDamageMultiplier());
                            // The effect sits at the midpoint between zombie and target, raised 1
                            // unit, pointing toward the target.
                            Vector3 effectPos = (attackDamage.FromPosition + target.Position) / 2 + new Vector3(0f, 1f, 0f);
                            Vector3 effectDir = target.Position - attackDamage.FromPosition;
                            attackDamage.SetSubInfo(AttackEffectType.KNIFE, effectPos, effectDir);

                            // Only targets that are IAttackTargets take the damage.
                            if (target is IAttackTarget attackTarget)
                            {
                                attackTarget.OnDamage(attackDamage);
                            }

                            timerCatch_Bite = 1;
                        }

                        break;
                    }
                case CatchState.PlayerEscapeSuccess:
                    if (catchContext == null)
                        _currentCatchState = CatchState.Finished;
                    break;
                case CatchState.PlayerEscapeFail:
                {
                    // The obstacle is disabled again on every tick of this stage.
                    character.Locomotion.SetObstacleEnable(false);
                    
                    // wait for player push animation playing
                    bool isRunning = CurrentAnimationIsName(_enemyCatchData._userFailId);
                    // Nothing happens until the fail clip is current and not in transition.
                    if (isRunning)
                    {
                        float normalizedTime = character.AnimaController.GetCurrentAnimatorStateInfo(0).normalizedTime;
                        // The push lands at 60% of the fail clip.
                        if (normalizedTime > 0.6f && !pushed)
                        {
                            if (target is IPushTarget pushTarget)
                            {
                                pushTarget.OnBePushed();
                            }

                            pushed = true;
                        }

                        // At 99%, the catch context is ended, callEnemy receives "catch" and the
                        // stage becomes Finished.
                        if (normalizedTime > 0.99f)
                        {
                            // end catch
                            ((ICatcher)character)?.CatchContext?.CatchEnd();
                            
                            character.callEnemy("catch");
                            _currentCatchState = CatchState.Finished;
                        }
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Ends any remaining catch context on exit, whichever stage led here; the
        /// null-conditionals skip this when none is left.
        /// </summary>
        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            ((ICatcher)character)?.CatchContext?.CatchEnd();
        }

        protected override bool CanExit(StateBase<string> state)
        {
            return _currentCatchState == CatchState.Finished;
        }

        #region  Animation playtime

        private void PlayAnimationFade(string anima, float normalizedTranslationDuration)
        {
            anima = character.GetAnimName(anima);
            character.AnimaController.CrossFade(anima, normalizedTranslationDuration);
        }
        #endregion

        /// <summary>
        /// Repeating the current stage does nothing. Only entering PlayerEscapeFail has side
        /// effects: it clears the push flag, then registers and plays a push exit animator with the
        /// fail clip.
        /// </summary>
        private void ChangeCatchState(CatchState targetState)
        {
            if (_currentCatchState == targetState)
                return;
            _currentCatchState = targetState;

            if (targetState == CatchState.PlayerEscapeFail)
            {
                pushed = false;
                // Reached from the loop only after the context was found non-null earlier in the
                // same tick.
                var context = character.CatchContext as ZombieCatchContext;
                var animator = new PushPlayerExitCatchAnimator(context, _enemyCatchData._userFailId);
                context.AddCatchExitAnimator(animator);
                animator.Play();
            }
        }
        
        
        private bool CurrentAnimationIsName(string name)
        {
            // Returns false during a transition, even when the named clip is its destination.
            if (character.AnimatorProxy.animator.IsInTransition(0)) return false;
            return character.AnimatorProxy.IsName(character.GetAnimName(name));
        }
    }
}
