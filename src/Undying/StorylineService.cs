/*
 * Answers storyline quest and task questions by forwarding each call to a matching delegate field
 * that some other part of the program assigns. Quest and task state getters and setters tolerate
 * an unassigned delegate: getters return Locked and setters do nothing. Every other forwarding
 * method invokes its delegate directly, so that delegate must be assigned before the first call.
 * The class also reads the anling choice from the current story-mode world and records endings in
 * the public save, checking for the all-endings achievement after each one.
 */
using System;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{ 
    public static class StorylineService
    {
        /// <summary>
        /// Each Impl field holds the real behaviour for the method of the same name; these wrappers
        /// add no logic of their own beyond null handling where shown.
        /// </summary>
        public static Func<string, bool> CheckTaskPassedImpl;

        public static Func<string, bool> CheckTaskRunningImpl;

        public static Func<string, bool, bool> CheckTaskPassed2Impl;

        public static Func<string, QuestState> GetQuestStateImpl;

        public static Action<string, QuestState> SetQuestStateImpl;

        public static Func<string, string, QuestState> GetTaskStateImpl;

        public static Action<string, string, QuestState> SetTaskStateImpl;

        public static Func<string, bool> CheckQuestRunningImpl;

        public static Action<string> StopQuestImpl;

        public static Action<string> StopTaskImpl;

        public static Action<string> ResetQuestImpl;

        public static Action<string> ResetTaskImpl;

        public static Action MarkMissionStateChangedImpl;

        public static bool CheckTaskPassed(string taskId)
        {
            return CheckTaskPassedImpl(taskId);
        }

        public static bool CheckTaskRunning(string taskId)
        {
            return CheckTaskRunningImpl(taskId);
        }

        public static bool CheckTaskPassed(string taskId, bool allowStopped)
        {
            // This overload uses its own delegate, separate from CheckTaskPassedImpl, so assigning
            // one does not cover the other.
            return CheckTaskPassed2Impl(taskId, allowStopped);
        }

        public static QuestState GetQuestState(string questId)
        {
            // With no implementation hooked up, every quest reads as Locked instead of throwing.
            if (GetQuestStateImpl == null)
            {
                return QuestState.Locked;
            }

            return GetQuestStateImpl(questId);
        }

        public static void SetQuestState(string questId,QuestState state)
        {
            // An unassigned setter silently drops the state change.
            if (SetQuestStateImpl == null)
            {
                return;
            }
   
            SetQuestStateImpl(questId, state);
        }

        public static QuestState GetTaskState(string questId,string taskId)
        {
            if (GetTaskStateImpl == null)
            {
                return QuestState.Locked;
            }

            return GetTaskStateImpl(questId, taskId);
        }

        public static void SetTaskState(string questId,string taskId,QuestState state)
        {
            if (SetTaskStateImpl == null)
            {
                return;
            }
   
            SetTaskStateImpl(questId, taskId, state);
        }

        public static bool CheckQuestRunning(string questId)
        {
            // No null check here, unlike the state getters, so an unassigned delegate throws
            // NullReferenceException.
            return CheckQuestRunningImpl(questId);
        }

        /// <summary>
        /// 强转任务状态为停止
        /// </summary>
        public static void StopQuest(string questId)
        {
            StopQuestImpl(questId);
        }
        
        /// <summary>
        /// 强转任务状态为停止
        /// </summary>
        public static void StopTask(string taskId)
        {
            StopTaskImpl(taskId);
        }

        public static void ResetQuest(string questId)
        {
            ResetQuestImpl(questId);
        }
        
        public static void ResetTask(string taskId)
        {
            ResetTaskImpl(taskId);
        }

        public static void MarkMissionStateChanged()
        {
            MarkMissionStateChangedImpl();
        }
        
        public static bool TryGetAnlingChoice(out AnlingChoiceType choiceType)
        {
            // The out value is set to Human even when false is returned, so callers must check the
            // return value before using it.
            choiceType = AnlingChoiceType.Human;

            // Only a StoryModeGameWorld with hasChosen set reports a choice; a null instance or
            // any other world type fails the pattern match and gives false.
            if (GameWorldBase.Instance is StoryModeGameWorld storyWorld && storyWorld.hasChosen)
            {
                choiceType = storyWorld.choiceType;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 记录主线结局
        /// </summary>
        public static void RecordEnding(EndingType endingType)
        {
            Debug.Log($"RecordEnding,endingType:{endingType}");

            // The ending is stored and saved before the all-endings check, so the check already
            // counts the ending just recorded.
            PublicSave.Instance.AddEndingAchieved(endingType);
            Save.PublicSaveService.Save();

            if (CheckAllEndingAchieved())
            {
                // This runs on every recorded ending once all endings are achieved, not only on
                // the first time the condition becomes true.
                AchievementService.TriggerAchievement("Ach_Chapter_FullAll");
            }
        }
        
        
        public static bool CheckAllEndingAchieved()
        {
            return PublicSave.Instance.AllEndingAchieved;
        }
    }

}
