/*
 * Offers the comfort-the-partner interaction and runs the hug it starts. CheckInteract accepts a
 * partner that needs reassuring while neither character is in danger and the partner is not
 * stunned, and it fills the tip generator that Description reads. OnInteract wraps HugAsync in a
 * command queued on the main player. HugAsync walks to the partner, plays the hug animation and
 * sets the two shared bool variables around the movement and caring phases. If the partner had
 * left earlier, finishing the hug also raises its pressure and fires the found events.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class ReassureInteract : InteractOptionProvider
    {
        /// <summary>
        /// The same id picks the button, the description term and the queued command's type.
        /// </summary>
        private const string ConstInteractId = "InteractData_Common_Comfort_Partner";

        [SerializeField]
        private AnimationPlayer animationPlayer;
        [SerializeField]
        private BoolReference isCareMovingVariable;
        [SerializeField]
        private BoolReference isCaringVariable;
        [SerializeField]
        private VoidEvent foundCodyEvent;
        
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton(ConstInteractId);
        }

        private void Start()
        {
            // Both shared flags start false, so observers see no movement or caring until a hug
            // begins.
            _tipGenerator = new InteractTipGenerator();

            isCaringVariable.Value = false;
            isCareMovingVariable.Value = false;
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // A target is accepted only as IPartnerCody here, while OnInteract takes any IPartner.
            if (interactTarget is IPartnerCody partner)
            {
                if (!partner.IsNeedReassure)
                    return false;
                if (CharacterService.GetMainPlayer().InDanger || partner.InDanger || partner.IsStun)
                    return false;
                
                // The tip's member type comes from the partner player, not from the main player as
                // in the other option providers.
                _tipGenerator.MemberType = CharacterService.GetPartnerPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(ConstInteractId);

                return true;
            }

            return false;
        }
        
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource cancellationTokenSource)
        {
            if (interactTarget is not IPartner partner)
                return;
            
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            // HugAsync runs on a token from this locally created source, which is separate from
            // the tokenSource parameter.
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            // UniTask.Lazy defers HugAsync until the command system awaits the task, so nothing
            // moves or animates if CheckCanPushCommand rejects the command.
            InterruptableGeneralCommand cmd = new InterruptableGeneralCommand(mainPlayer, partner.Entity)
            {
                CommandType = ConstInteractId,
                LazyTask = UniTask.Lazy(() => HugAsync(mainPlayer, partner, tokenSource.Token))
            };
            
            if (mainPlayer.CheckCanPushCommand(cmd))
                mainPlayer.PushCommand(cmd);
        }

        private async UniTask HugAsync(IMainPlayer mainPlayer, IPartner partner, CancellationToken token)
        {
            CareContext careContext = new CareContext(mainPlayer as ICarer, partner as ICareTarget);
            
            careContext.CareStart();
            
            
            // The partner's position is read once, so the player moves to and turns toward that
            // spot even if the partner moves meanwhile.
            Vector3 codyPos = partner.Position;
            isCareMovingVariable.Value = true;
            await mainPlayer.MoveTo(codyPos, 3f, 0.5f, token);
            await mainPlayer.RotateToAsync(codyPos, token);
            isCareMovingVariable.Value = false;

            // HasLeave is read and cleared before the animation, so only this hug carries the
            // found bonus, kept in the local hasLeave.
            bool hasLeave = CodyService.HasLeave;
            CodyService.HasLeave = false;

            InventoryService.RefreshInventorySlotCount();
            
            isCaringVariable.Value = true;
            UniTask animationTask = animationPlayer.Play(default, mainPlayer);
            // About one second of frame time is summed from Time.deltaTime after the animation
            // starts before the reassure event and bubble fire; the code then waits for the
            // animation itself.
            float timer = 0f;
            while (timer < 1f)
            {
                timer += Time.deltaTime;

                await Task.Yield();
            }

            EventService.TriggerReassureEvent();
            UIService.ShowPressureReliefBubble();
            await animationTask;
            
            // Care ends and the caring flag clears only after the animation task completes.
            careContext.CareEnd();
            isCaringVariable.Value = false;
            
            if (hasLeave)
            {
                // The bonus adds 50 to the partner's Pressure attribute, then raises both the
                // named event and the Atoms event.
                partner.AddAttributeValue("Pressure", 50f);
                EventService.Trigger("FoundCody");
                foundCodyEvent.Raise();
            }
        }
    }
}
