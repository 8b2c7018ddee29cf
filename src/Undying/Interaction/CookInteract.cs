/*
 * Offers a cooking option for ICookPlatform targets that opens the cook dialog rather than
 * crafting directly. CheckInteract and OnInteract both remember the platform. InteractEffectSend
 * later forwards effect codes to that platform.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.Service;

namespace Undying.Interaction
{
    public class CookInteract : InteractOptionProvider, IProgressSource, IInteractEffectSender
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Op_Plat_Food");
        public override string Description => _tipGenerator.Result;
        public TimelineAnimationPlayerV2 CookAnimationPlayer => cookAnimationPlayer;
        public float Progress { get; private set; } = -1;
        [SerializeField] private TimelineAnimationPlayerV2 cookAnimationPlayer;
        
        private ICookPlatform _cookPlatform;
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is ICookPlatform cookPlatform)
            {
                _cookPlatform = cookPlatform;
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Op_Plat_Food");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The method is async void, so the caller has nothing to await, and the dialog is shown
        /// only after the Task.Yield continuation, once OpenCookPlatform has run.
        /// </summary>
        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ICookPlatform cookPlatform)
            {
                cookPlatform.OpenCookPlatform();
                _cookPlatform = cookPlatform;
                await Task.Yield();

                // Power counts as required only when infinite power is off and the platform can
                // spend it; with infinite power on, the result is false whatever the platform.
                var require = !ElectricityService.InfinitePower && cookPlatform.CanCostPower;
                GameUI.Instance.Dialog.Show("Dialog_Cook")
                    .SendData(cookPlatform, require);
            }
        }

        public void InteractEffectSend(int type)
        {
            if (_cookPlatform is IInteractEffectReceiver receiver)
            {
                // The int is cast straight to InteractEffectType. Nothing is sent when no platform
                // has been remembered or it isn't an IInteractEffectReceiver.
                var effectType = (InteractEffectType)type;
                receiver.InteractEffectReceive(effectType);
            }
        }
    }
}
