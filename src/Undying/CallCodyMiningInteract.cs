/*
 * Lets the player send Cody to mine ore. Every OreBehaviour target is accepted and always uses the
 * SecondAction button. On interaction, Cody must have a tool with the pickaxe item id, found with
 * an argument of 1f, and the found reference is passed to BeCallToMining.
 */
using Sirenix.OdinInspector;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Undying
{
    public class CallCodyMiningInteract : CallCodyInteractBase
    {
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
            _tipGenerator.MemberType = MemberType.Cody;
            _tipGenerator.Term = "InteractData_Mine";
        }

        public override string Description => _tipGenerator.Result;

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return "SecondAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is OreBehaviour shake)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This overrides OnInteract directly, so the base class's OnInteract and its hook are not
        /// used here. Cody is taken from CharacterService.GetCody() rather than from the partner
        /// player.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is OreBehaviour fixableObj)
            {
                var codyPlayer = CharacterService.GetCody();
                if (codyPlayer is IPartnerCody partnerCody)
                {
                    string pickaxeItemId = "Item_Weapon_Melee_Pickaxe_T01";
                    // Without a matching pickaxe the interaction ends here and Cody is not called.
                    if (!codyPlayer.FindToolWithItemId(pickaxeItemId, 1f, out ItemReference pickaxeRef))
                    {
                        return;
                    }
                
                    var callResult = partnerCody.BeCallToMining(fixableObj.gameObject, pickaxeRef);
                }
            }
        }
    }
}
