/*
 * Offers a "check" interaction on search points. CheckInteract decides whether it is available,
 * ConvertToInteractOptionInstance marks it as a warning while the main player is in danger, and
 * OnInteract queues a command on the main player. The command's task plays a crouch animation at
 * the point's anchor, unlocks the point, raises the found event and adds one search experience.
 */
using Cysharp.Threading.Tasks;
using Undying;
using Undying.AI;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

public class SearchInteract : InteractOptionProvider
{
    [SerializeField]
    private AnimationPlayer crouchSearchAnimationPlayer;


    public override string Description
    {
        get
        {
            return LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Check"));
        }
    }

    public override string GetButtonString(IInteractTarget interactTarget)
    {

        return InteractService.GetMainPlayerInteractButton("InteractData_Common_Check");
    }

    public override bool CheckInteract(IInteractTarget interactTarget)
    {
        if (interactTarget is SearchPointBehaviour searchPointBehaviour)
        {
            // The discovery check is skipped only for zombie-discovery points that are also
            // ZombieAnlingDiscoveryPointBehaviour. Every other point must pass CodyService when
            // GetCody returns an ICody. If GetCody does not return an ICody, the point is allowed.
            if (searchPointBehaviour.SearchPointType != SearchPointType.ZOMBIE_DISCOVERY || !(searchPointBehaviour is ZombieAnlingDiscoveryPointBehaviour))
            {
                if (CharacterService.GetCody() is ICody && !CodyService.CheckCanDiscoverSearchPoint(searchPointBehaviour.SearchPointType))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    public override InteractOptionInstance ConvertToInteractOptionInstance(IInteractTarget interactTarget)
    {
        InteractOptionInstance interactOptionInstance = base.ConvertToInteractOptionInstance(interactTarget);
        IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
        interactOptionInstance.State = mainPlayer.InDanger ? InteractOptionState.Warning : InteractOptionState.Normal;
        return interactOptionInstance;
    }

    public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
    {
        if (interactTarget is SearchPointBehaviour searchPointBehaviour)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            // UniTask.Lazy wraps SearchAsync without starting it, so building this command plays
            // no animation. The search runs only through a command that CheckCanPushCommand
            // accepted and pushed.
            var interruptableGeneralCommand = new InterruptableGeneralCommand(mainPlayer, searchPointBehaviour.gameObject)
            {
                CommandType = "SearchCommand",
                LazyTask = UniTask.Lazy(() => SearchAsync(mainPlayer, searchPointBehaviour)),
                CancelTokenSource = null
            };

            if (mainPlayer.CheckCanPushCommand(interruptableGeneralCommand))
            {
                mainPlayer.PushCommand(interruptableGeneralCommand);
            }
        }
    }

    /// <summary>
    /// Unlocking, the found event and the experience gain all come after the awaited animation. If
    /// that await ends in an exception, the point stays locked and no experience is granted.
    /// </summary>
    private async UniTask SearchAsync(IMainPlayer mainPlayer, SearchPointBehaviour searchPointBehaviour)
    {
        crouchSearchAnimationPlayer.SetAnchor(searchPointBehaviour.GetAnchor().transform);
        await crouchSearchAnimationPlayer.Play(default, mainPlayer);

        searchPointBehaviour.Unlock();

        EventService.TriggerCodyFoundEvent(searchPointBehaviour.SearchPointType);
        CodyService.ChangeCodyExp(BasicAbilityType.Search, 1);
    }
}
