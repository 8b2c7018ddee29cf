/*
 * Runs Cody's mining action. A timeline animation plays, and once it finishes the ore is broken
 * and the tool wears. Setup must supply the ore and the tool before the state is entered. Result
 * stays null while the animation runs, and the state may exit only once Result holds a value; only
 * true breaks the ore on exit.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class MiningState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        private OreBehaviour _oreBehaviour;

        public bool? Result { get; set; }
        
        private ItemReference _toolItemRef;

        protected override bool NeedExitTime => true;

        public void Setup(OreBehaviour oreBehaviour, ItemReference toolItemRef)
        {
            _oreBehaviour = oreBehaviour;
            _toolItemRef = toolItemRef;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            Result = null;
            
            animationPlayer.Play();
        }
        
        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // The end of the animation is the only success signal set here.
            if (!animationPlayer.Playing)
            {
                Result = true;
            }
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            animationPlayer.Stop();

            if (Result == true)
            {
                var endurance = 0;
                // Without a valid tool no durability is spent, and Break receives 0.
                if (_toolItemRef.IsValid())
                {
                    // The durability cost comes from the ore and is subtracted from the tool
                    // before the extra output count is read from the tool's item info.
                    var cost = _oreBehaviour.CalculateEnduranceCost();
                    _toolItemRef.ChangeEndurance(-cost);
                    endurance = ItemService.CalculateMiningAdditionalOutputCount(_toolItemRef.GetItemInfo());
                }
                _oreBehaviour.Break(endurance);
                EventService.TriggerInteract("InteractData_Mine", MemberType.Cody.ToString());
            }
        }
        
        protected override bool CanExit(StateBase<string> state)
        {
            return Result.HasValue;
        }

        public void NotifyHit()
        {
            // Hits that arrive before Setup has supplied an ore are ignored.
            if (_oreBehaviour != null)
            {
                _oreBehaviour.OnHit();
                SoundService.PlaySFX3DOneShot("event:/SFXV2/CharPlayerInteract/PickaxeMining", _oreBehaviour.transform.position);
            }
        }
    }
}
