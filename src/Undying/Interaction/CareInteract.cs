/*
 * Lets the main player check on a partner by walking up and hugging them. CheckInteract refuses
 * when Anling is the main player under Cody pressure overload, when either character is in danger
 * or dying, when the partner cannot be checked, in dream levels, or when the partner is behind the
 * player. OnInteract wraps HugAsync in an interruptable command and pushes it on the main player
 * only if the player accepts it. HugAsync moves, turns and plays the animation, toggling the
 * shared flags around each phase. It then ends the care context, raises events, shows a status
 * bubble and may add a buff.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using Undying.Animal;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class CareInteract : InteractOptionProvider
    {
        [SerializeField] private AnimationPlayer animationPlayer;

        /// <summary>
        /// The moving flag covers the walk and turn; the caring flag covers the animation. Both are
        /// cleared in Start.
        /// </summary>
        [SerializeField] private BoolReference isCareMovingVariable;
        [SerializeField] private BoolReference isCaringVariable;
        [SerializeField] private VoidBaseEventReference beCareEvent;
        [SerializeField] private StringConstant beCareEventBusEvent;

        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Main_CheckPartner");
        }

        void Start()
        {
            _tipGenerator = new InteractTipGenerator();

            isCaringVariable.Value = false;
            isCareMovingVariable.Value = false;
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IPartner anling)
            {
                var mainPlayer = CharacterService.GetMainPlayer();

                // Cody's pressure overload blocks the check only when Anling is the main player.
                if (mainPlayer is IAnling && CodyService.PressureOverload)
                {
                    return false;
                }

                if (mainPlayer.InDanger || anling.InDanger)
                {
                    return false;
                }

                if (anling.IsDying || mainPlayer.IsDying)
                {
                    return false;
                }
                
                if (!anling.CanBeCheck)
                {
                    return false;
                }

                var currentLevelId = LevelService.GetCurrentLevelId();
                // Any level whose id contains "Dream" blocks the interaction.
                if (currentLevelId.Contains("Dream"))
                {
                    return false;
                }
                
                
                // The partner has to be in front of the main player.
                var vec = anling.Position - mainPlayer.Position;
                // Only the sign of this dot product with the unnormalised offset matters, and 0
                // (exactly beside the player) is refused. Example: forward (0,0,1) and offset
                // (1,0,-2) give -2, so the check is refused.
                var angleToFront = Vector3.Dot(mainPlayer.GetTransform().forward, vec);
                if (angleToFront <= 0)
                {
                    return false;
                }

                _tipGenerator.MemberType = anling.GetMemberType();
                _tipGenerator.Term =
                    InteractService.GetInteractDescriptionTerm("InteractData_Common_Main_CheckPartner");

                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource a)
        {
            if (interactTarget is IPartner partner)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                // The hug runs on its own new token source, not on the source passed in.
                var cancellationTokenSource = new CancellationTokenSource();
                // UniTask.Lazy defers HugAsync until the command first awaits it, so nothing
                // starts if the push is refused.
                var hugCommand = new InterruptableGeneralCommand(mainPlayer, partner.Entity)
                {
                    CommandType = "HugCommand",
                    LazyTask = UniTask.Lazy(() => HugAsync(mainPlayer, partner, cancellationTokenSource.Token))
                };
                if (mainPlayer.CheckCanPushCommand(hugCommand))
                {
                    LogService.Log("PushCommand", default(LogLabelType));
                    mainPlayer.PushCommand(hugCommand);
                }
            }
        }

        private async UniTask HugAsync(IMainPlayer mainPlayer, IPartner partner, CancellationToken token)
        {
            var carerContext = new CareContext(mainPlayer as ICarer, partner as ICareTarget);
            carerContext.CareStart();

            LogService.Log("HugAsync Start");

            var hugPosition = partner.Position;

            isCareMovingVariable.Value = true;
            LogService.Log("Moving");
            // An Anling main player walks at 0.5 and any other at 0.25.
            var walkSpeed = mainPlayer is IAnling ? 0.5f : 0.25f;
            await mainPlayer.MoveTo(hugPosition, 3.0f, walkSpeed, token);
            LogService.Log("Rotating");
            await mainPlayer.RotateToAsync(hugPosition, token);
            isCareMovingVariable.Value = false;

            isCaringVariable.Value = true;
            LogService.Log("Animation Playing");
            await animationPlayer.Play(default, mainPlayer);

            isCaringVariable.Value = false;

            // The care context ends only after the animation has finished, so an exception or
            // cancellation during the awaits skips the end and the events after it.
            carerContext.CareEnd();

            // Both the atom event and the event-bus event fire, the latter carrying the partner's
            // member type as a string.
            beCareEvent.Event.Raise();
            EventService.Trigger(beCareEventBusEvent.Value, partner.GetMemberType().ToString());

            // Only Anling and Cody have a status bubble; other member types get none.
            switch (partner.GetMemberType())
            {
                case MemberType.ANLING:
                    UIService.ShowAnlingStatusBubble();
                    break;
                case MemberType.CODY:
                    UIService.ShowCodyStatusBubble();
                    break;
            }

            // The HasBuff check keeps the DontMove buff from being stacked on an Anling partner.
            if (partner is IPartnerAnling && !partner.HasBuff("DontMove"))
            {
                partner.AddBuff(BuffService.GetBuffInstance("DontMove"));
            }
        }
    }
}
