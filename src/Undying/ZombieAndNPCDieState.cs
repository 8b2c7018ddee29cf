/*
 * Runs a character's death from knockdown to removal. Entry cuts the ragdoll when the enemy
 * carries a slice flag. It also moves the character's parent under the level root, stops movement
 * and attack detection, and cross-fades into a knockdown clip. It then disables the nav mesh agent
 * and any DynamicObstacle on the parent, and silences animator layer 1. OnLogic then steps through
 * stages in _dieAnimationState. The corpse lies down and is scheduled to disappear after a
 * configured number of game minutes. When that time comes, a death effect spawns and the model
 * sinks for two seconds before the character is destroyed.
 */
using SF;
using Undying.AI;
using Undying.HFSM;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class ZombieAndNPCDieState : GeneralState
    {
        [SerializeField]
        private LegacyZombieAndNPCCharacter character;
        /// <summary>
        /// Chooses the knockdown clip on entry: true selects the back clip, false the front clip.
        /// </summary>
        private bool _dieFront;
        /// <summary>
        /// Death stage: 0 waits for the knockdown clip, 1 lies until the disappear time, 2 sinks,
        /// and 3 is reached after Destroy and matches no case.
        /// </summary>
        private int _dieAnimationState;
        private string _dieAnim;
        private readonly STimer _timer = new STimer();
        /// <summary>
        /// Absolute game time in seconds, taken from TimeService, at which the corpse starts to
        /// vanish.
        /// </summary>
        private float _timeForDisappear;

        public Animator Animator => character.AnimaController;

        public void Init(LegacyZombieAndNPCCharacter ch)
        {
            character = ch;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            if (character is EnemyController enemyController)
            {
                if (enemyController.SliceFlag)
                {
                    enemyController.Cut(
                        enemyController.ModelTransform.GetComponent<SliceableRagdollCreator>(),
                        enemyController.SliceDirection
                    );
                }
            }

            var parent = character.transform.parent;
            if (parent != null)
            {
                // It is the parent, not the character itself, that is reattached under the level's
                // transform.
                parent.SetParent(LevelBase.Instance.transform);
            }
            
            character.OnEnterDead();
            
            character.Locomotion.StopDirectXZ();
            character.Locomotion.StopPathFind();

            character.AttackDetector.SetDetectorActive(false);
            string anim = null;
            anim = _dieFront ? "knockdown_back_1" : "knockdown_front_1";
            AnimatorStateInfo current = Animator.GetCurrentAnimatorStateInfo(0);
            // A character that dies while lying in the pushdown loop or standing up from it gets
            // the pushover knockdown instead of a front or back one.
            if (current.IsName("zombie_normal_hold_pushover_loop") ||
                current.IsName("zombie_normal_hold_stand_up"))
            {
                anim = "knockdown_pushover";
            }

            // The resolved name is kept so stage 0 can recognise when this clip is current.
            _dieAnim = character.GetAnimName(anim);
            Animator.CrossFade(_dieAnim, 0.5f);
            if (character.Locomotion.navMeshAgent.enabled) character.Locomotion.navMeshAgent.enabled = false;
            _dieAnimationState = 0;
            character.OnDead();

            if (parent != null && parent.TryGetComponent<DynamicObstacle>(out var obstacle))
            {
                obstacle.enabled = false;
            }

            // Layer 1 is zeroed only when it exists, leaving the base layer in charge.
            if (Animator.layerCount > 1)
            {
                Animator.SetLayerWeight(1, 0f);
            }
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            switch (_dieAnimationState)
            {
                case 0:
                    string animSkin = null;
                    animSkin = _dieAnim;

                    // Stage 0 advances only when no transition is running, the knockdown is the
                    // current state and it has played to normalized time 1.
                    if (!Animator.IsInTransition(0))
                    {
                        if (Animator.GetCurrentAnimatorStateInfo(0).IsName(animSkin))
                        {
                            if (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                            {
                                _dieAnimationState = 1;
                                // The lying clip is chosen by comparing the resolved knockdown
                                // name with a fixed state name, and any other name gets
                                // laydown_up_1.
                                if (animSkin != null && animSkin == "zombie_normal_knockdown_back_1")
                                {
                                    Animator.Play(character.GetAnimName("laydown_down_1"), 0);
                                }
                                else
                                {
                                    Animator.Play(character.GetAnimName("laydown_up_1"), 0);
                                }

                                EnemyConfig enemyConfig = SingletonData.EnemyConfig;
                                // Example: a setting of 2 minutes at game time 100 s schedules the
                                // disappearance for 220 s.
                                _timeForDisappear = (float)TimeService.GetGameTotalSeconds() + enemyConfig._corpseDisappearMinute * 60;
                                
                                // OnDrop runs once, as the stage moves to 1.
                                character.OnDrop();
                            }
                        }
                    }
                    break;
                case 1:
                    if((float)TimeService.GetGameTotalSeconds() > _timeForDisappear)
                    {
                        _dieAnimationState = 2;
                        _timer.Restart(2.0f);
                        
                        var effectPrefab = SUtils.InstantiatePrefabAsset("Assets/_GameAssets/scenes/maps/common_fx_1/res_2/VFX_Enemy_Death.prefab");
                        // The effect sits under the model's first child, lowered to the height of
                        // the character's transform.
                        var fxPos = character.ModelTransform.GetChild(0).position;
                        fxPos.y = character.transform.position.y;
                        effectPrefab.transform.position = fxPos;
                    }
                    break;
                case 2:
                    // Sinks at 0.5 units per second regardless of frame rate, so about one unit
                    // over the two-second timer.
                    Vector3 pos = character.ModelTransform.position + new Vector3(0f, -0.5f, 0f) * Time.deltaTime;
                    character.ModelTransform.position = pos;

                    if (_timer.overTime)
                    {
                        _dieAnimationState = 3;
                        // Destroy runs once, because stage 3 matches no case.
                        character.Destroy();
                    }
                    break;
            }
        }
    }
}
