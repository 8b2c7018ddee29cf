/*
 * A GOAP action in which the partner hunts the animal held by the agent's "Hunt" goal instance.
 * The action is usable only when that target exists, has an IAnimal component, can be hunted and
 * is not in a nest. PrePerform resets the fail flag and plays the hunt animation. OnAnimationHit
 * then rolls a 50% chance: success kills the animal and restores Anling's Hunger, Thirsty and Hp,
 * and failure sets the flag that makes Perform return Failed. PostPerform clears the goal's
 * target.
 */
using System;
using UnityEngine;
using Undying.Animal;
using Undying.GameCharacter.Player;
using SGoap;
using BehaviorDesigner.Runtime;
using Undying.Service;

namespace Undying
{
    public class HuntAction : SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        [SerializeField] private AnimationPlayer huntAnimationPlayer;

        [SerializeField] private float hungerRecover = 20;
        [SerializeField] private float thirstyRecover = 20;
        [SerializeField] private float hpRecover = 20;
        private CharacterAIAgent _agent;
        private bool _huntFailFlag;
        private IAnimal _huntingAnimal;

        public void Bind(CharacterAIAgent context)
        {
            _agent = context;
        }

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                // Unlike IsUsable, this reads CurrentGoalInstance, so the anchor finds the animal
                // only while Hunt is the active goal; otherwise it falls back to this transform
                // with a range of 0.5.
                if (_agent.CurrentGoalInstance is HuntGoal huntGoal)
                {
                    var animalTarget = huntGoal.AnimalTarget;
                    // The target may be cleared or destroyed while moving, so it is null-checked here.
                    if (animalTarget != null && animalTarget.TryGetComponent<IAnimal>(out var animal) && animal.CanBeHunt)
                    {
                        return (animalTarget.transform.position, animalTarget.transform.forward, 1);
                    }
                }
                Debug.LogError($"无法到达目标");
                var t = transform;
                return (t.position, t.forward, 0.5f);
            }
        }
        
        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => true;

        public override bool IsUsable()
        {
            if (_agent.GetGoalInstance("Hunt") is HuntGoal huntGoal)
            {
                var goalTarget = huntGoal.AnimalTarget;
                if (goalTarget == null)
                {
                    return false;
                }

                if (!goalTarget.TryGetComponent<IAnimal>(out var animal))
                {
                    return false;
                }

                if (!animal.CanBeHunt)
                {
                    return false;
                }

                // Animals in a nest cannot be hunted, even when CanBeHunt is true.
                if (animal.InNest)
                {
                    return false;
                }

                return base.IsUsable();
            }
            return false;
        }

        public override bool PrePerform()
        {
            if (_agent.GetGoalInstance("Hunt") is HuntGoal goal)
            {
                _huntFailFlag = false;
                var partner = CharacterService.GetPartnerPlayer();
                huntAnimationPlayer.Play(default, partner);
                return true;
            }
            return false;
        }

        public override EActionStatus Perform()
        {
            // The flag is checked before the animation state, so a failed hit ends the action at
            // once, even in the middle of the animation.
            if (_huntFailFlag)
            {
                return EActionStatus.Failed;
            }
            return huntAnimationPlayer.Playing?EActionStatus.Running:EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            if (_agent.GetGoalInstance("Hunt") is HuntGoal huntGoal)
            {
                // The target is cleared so a finished hunt does not make the action usable again
                // on the same animal.
                huntGoal.AnimalTarget = null;
            }
            _huntingAnimal = null;
            return true;
        }

        public override void OnFailed()
        {
            _huntingAnimal = null;
            base.OnFailed();
        }

        /// <summary>
        /// Runs at the moment the animation hits. It looks up the goal's animal again, so an animal
        /// that stopped being huntable during the wind-up is dropped instead of killed.
        /// </summary>
        public void OnAnimationHit()
        {
            if (_agent.GetGoalInstance("Hunt") is HuntGoal huntGoal)
            {
                var animalTarget = huntGoal.AnimalTarget;
                var foundAnimal = animalTarget.TryGetComponent(out _huntingAnimal);
                if (!foundAnimal || !_huntingAnimal.CanBeHunt)
                {
                    // This path leaves the fail flag clear, so Perform reports Success once the
                    // animation ends even though nothing was killed.
                    huntGoal.AnimalTarget = null;
                    return;
                }

                // Range over floats includes both ends; values below 0.5 succeed, which is about
                // half of all rolls.
                var rand = UnityEngine.Random.Range(0f, 1f);
                if (rand < 0.5f)
                {
                    _huntingAnimal.Kill();
                    _huntFailFlag = false;
                    var anling = CharacterService.GetAnling();
                    anling.AddAttributeValue("Hunger", hungerRecover);
                    anling.AddAttributeValue("Thirsty", thirstyRecover);
                    anling.AddAttributeValue("Hp", hpRecover);
                }
                else
                {
                    // The fail flag is cleared by a later kill or when a new hunt starts in
                    // PrePerform, so only this hunt's Perform fails.
                    _huntFailFlag = true;
                }
            }
        }
    }
}
