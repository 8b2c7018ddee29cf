/*
 * Lets the main player call the partner to learn from the command the main player is running.
 * Start registers CheckCanCallCodyLearn with CodyService, so the same test can be reached from
 * outside this interact, and CheckInteract simply returns its result. The test requires a partner
 * that is not running a command and has no assist target. It also requires a running, learnable
 * main-player command whose interact data allows learning. For craft commands it further requires
 * a started craft, an unfinished quest task and less than 180 seconds of game time since the craft
 * began. Each passing test also tries to start an assist-craft bubble talk.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;
    using TimeService = Undying.Service.TimeService;

    public class CallCodyStudyInteract : CallCodyInteractBase
    {
        /// <summary>
        /// questGraph and taskId are set in the inspector and are read only for craft commands.
        /// </summary>
        [SerializeField]
        private QuestGraph questGraph;

        [SerializeField]
        private string taskId;
        
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_CallCodyLearn");
        
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_CallCodyLearn"));
        
        public override bool BusyCanInteract => true;

        private void Start()
        {
            CodyService.CheckCanCallCodyLearnImpl = CheckCanCallCodyLearn;
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return CheckCanCallCodyLearn();
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IStudyTarget sTarget)
            {
                if (CharService.GetPartnerPlayer() is IPartnerCody pCody)
                {
                    // The custom bubble talk starts only when BeCallToStudy reports success.
                    if (pCody.BeCallToStudy(sTarget.GameObject))
                    {
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Custom);
                    }
                }
            }
        }

        private bool CheckCanCallCodyLearn()
        {
            var codyPlayer = CharService.GetPartnerPlayer();
            if (!(codyPlayer is IPartnerCody pCody))
            {
                return false;
            }

            // A partner whose current command is running cannot be called.
            if (codyPlayer.CurrentCommand is {Running: true})
            {
                return false;
            }

            if (pCody.AssistTargetCommand != null)
            {
                return false;
            }
                
            var mCommand = CharService.GetMainPlayer().CurrentCommand;
            if (!(mCommand is ILearnableCommand learnCommand))
            {
                return false;
            }

            // Checked after the type test, so a learnable command that is not running is rejected.
            if (mCommand is not {Running: true})
            {
                return false;
            }
                        
            var iData = SingletonData.InteractDatabase.GetData(learnCommand.StudyKey);
            // A Calllearn value of 0 disables calling for that study key.
            if (iData == null || iData.Calllearn == 0)
            {
                // 如果没有数据，就不让叫Cody来学
                return false;
            }
            
            if (learnCommand is CraftCommand craftCommand)
            {
                ICraftPlatform cpBehaviour = craftCommand.TargetGameObject.GetComponent<ICraftPlatform>();
                if (!cpBehaviour.CraftStarted)
                {
                    return false;
                }

                // Once the configured task is finished, calling for craft learning is no longer
                // offered.
                if (questGraph.CheckTaskState(taskId, QuestState.Finished))
                {
                    return false;
                }
                
                // Example: for a craft started at game second 1000, the check passes up to second
                // 1179. At second 1180 the difference reaches 180 and the check fails.
                if (TimeService.GetGameTotalSeconds() - cpBehaviour.CraftStartTime >= 180)
                {
                    return false;
                }
                
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.AssistCraft);
                return true;
            }

            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.AssistCraft);
            return true;
        }
    }
}
