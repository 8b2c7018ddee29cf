/*
 * Provides the "talk" option for NPCs. The option is offered only for NPC controllers that have an
 * actor, are not hostile at their friendship level and have not been talk-banned manually. For
 * overhead talk, a normal-AI NPC first gets its raid handling. If one of its quests has an active
 * task, talking completes that task instead of starting a conversation. Otherwise a Yarn dialog
 * opens, or a "TalkToPlayer" event fires if no program or start node is set. Bubble talk instead
 * starts a Yarn bubble conversation.
 */
using Undying.GameCharacter.Player;
using Undying.Interaction;
using UnityEngine;
using Undying.Service;
using Undying.UI;
using Undying.Actor;
using Ludiq;

namespace Undying
{
	public class TalkInteract : InteractOptionProvider
	{
        public override string Description => LanguageService.GetTranslation("Talk");


        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Talk");
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Any target that is not an NPCController is rejected at the end of this method.
            NPCController controller = interactTarget as NPCController;
            if (null != controller)
            {
                if (controller.Actor == null)
                    return false;
                // Hostility comes from the actor's friendship level through NPCService, so an NPC
                // can lose the option when that level changes.
                if (NPCService.GetNpcIsAgainstPlayer(controller.Actor._friendshipLv))
                {
                    return false;
                }
                if (controller.isTalkBannedManually)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            NPCController controller = interactTarget as NPCController;

            if (null == controller)
            {
                return;
            }
            YarnProgram yarnProgram = controller._yarnProgram;
            string startNode = controller._yarnStartNode;
            // The NPC's GameObject is passed to Yarn as the "NPC" variable. Both the dialog path
            // and the bubble path use it.
            AotDictionary variables = new AotDictionary { { "NPC", controller.gameObject } };
            if (controller.TalkType == TalkType.OverheadTalk)
            {
                //处理正常的NPC交互（可以加入任务）
                if (controller is NPCControllerNormalAI normalAI)
                {
                    // These two steps run before the quest check. A normal-AI NPC therefore gets
                    // TryRaid(false) and a set raid flag whether the talk ends in quest completion
                    // or in dialog.
                    normalAI.TryRaid(false);
                    controller.NpcBlackboard._raidFlag = true;

                    if (TryGetQuest(normalAI.QuestInfos, out NPCQuestInfo questInfo, out string taskId))
                    {
                        // The early return means that when a quest task is found, no conversation
                        // opens. This holds even if completion is later blocked by danger.
                        OnQuestInteractButton(questInfo, taskId);
                        return;
                    }
                }
                if (yarnProgram != null && !string.IsNullOrEmpty(startNode))
                {
                    // A dialog opens only when both a program and a non-empty start node exist.
                    // Missing either one falls back to the NPC's own event.
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(yarnProgram, startNode, variables);
                }
                else
                {
                    controller.TriggerEvent("TalkToPlayer");
                }
                Debug.Log("talk");
            }
            else if(controller.TalkType == TalkType.BubbleTalk)
            {
                // A talk type that is neither overhead nor bubble falls through both branches, so
                // nothing happens.
                DialogueService.StartYarnDialogBubble(yarnProgram,startNode,variables);
            }
        }

        /// <summary>
        /// Completes an NPC quest task unless the player or the partner is in danger.
        /// </summary>
        private void OnQuestInteractButton(NPCQuestInfo questInfo, string taskId)
        {
            
            bool isPlayerInDanger = false;
            var player = CharacterService.GetMainPlayer();
            var partner = CharacterService.GetPartnerPlayer();
            // && binds tighter than ||, so danger for either character, when that character
            // exists, blocks completion.
            if (player != null && player.InDanger || partner != null && partner.InDanger)
                isPlayerInDanger = true;

            //在危险状态下，不能完成NPC发布的任务
            if (isPlayerInDanger)
            {
                var playerInDanger = SingletonData.NpcConfig;

                // The danger text from the NPC config appears as a bubble on this provider's own
                // GameObject, not on the NPC.
                DialogueService.ShowDialogueBubble(this.gameObject, playerInDanger.Text_UserInDanger, new Vector3(0, 0, 0), 3);
                return;
            }

            var questGraph = questInfo._questGraph;
            if (questGraph != null)
            {
                // A quest info without a graph is skipped silently, leaving the task incomplete.
                questGraph.CompleteTask(taskId);
                Debug.Log(taskId);
            }
        }


        /// <summary>
        /// Returns the first active task it finds, scanning quest infos in array order and then
        /// each info's task IDs. For example, if info 0 has tasks [a, b] and only b is active, it
        /// returns b with info 0. Null or empty input returns false with both outputs null.
        /// </summary>
        bool TryGetQuest(NPCQuestInfo[] questInfos, out NPCQuestInfo outputQuestInfo, out string taskId)
        {
            outputQuestInfo = null;
            taskId = null;
            if (null == questInfos || 0 == questInfos.Length)
            {
                return false;
            }
            for (int i = 0; i < questInfos.Length; i++)
            {
                var questGraph = questInfos[i]._questGraph;
                var taskIds = questInfos[i]._taskId;
                for (int j = 0; j < taskIds.Length; j++)
                {
                    if (questGraph.CheckTaskState(taskIds[j], Undying.QuestState.Active))
                    {
                        taskId = taskIds[j];
                        outputQuestInfo = questInfos[i];
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
