/*
 * Wraps a storyline graph and builds two lookup tables once, at construction. Quest nodes are
 * indexed by questId from the graph's nodes, then task nodes by taskId from each quest's own
 * sub-graph. Getters and setters go through these tables; for an unknown id they log an error and
 * then return Locked or do nothing. Setting a quest state cascades to its tasks.
 */
using System;
using System.Collections.Generic;
using Undying.Storyline;
using UnityEngine;

namespace Undying
{
    public class StorylinePublicAPI
    {
        private readonly StorylineGraph _graph;
        private readonly Dictionary<string, QuestBaseNode> _questLookUpDic;
        private readonly Dictionary<string, TaskBaseNode> _taskLookUpDic;

        public StorylinePublicAPI(StorylineGraph graph)
        {
            _graph = graph;
            _questLookUpDic = new Dictionary<string, QuestBaseNode>();

            foreach (var node in graph.nodes)
            {
                if (node is QuestBaseNode questNode)
                {
                    // Dictionary.Add throws on a duplicate questId, so two quests with the same id
                    // make construction fail.
                    _questLookUpDic.Add(questNode.questId, questNode);
                }
            }

            _taskLookUpDic = new Dictionary<string, TaskBaseNode>();
            // Tasks come only from the sub-graphs of indexed quests, so a task node placed
            // directly in the storyline graph is not looked up.
            foreach (var questNode in _questLookUpDic.Values)
            {
                foreach (var node in questNode.questGraph.nodes)
                {
                    if (node is TaskBaseNode taskNode)
                    {
                        try
                        {
                            // Task ids must be unique across all quests, not just within one
                            // quest.
                            _taskLookUpDic.Add(taskNode.taskId, taskNode);
                        }
                        catch (Exception e)
                        {
                            // On a duplicate id, logs the quest ids of the stored task and the new
                            // task, then rethrows so construction still fails; other exceptions
                            // are rethrown without a log.
                            if (e is ArgumentException)
                            {
                                Debug.LogError("Exist:" + _taskLookUpDic[taskNode.taskId].Graph.questId +
                                               ",Current:" + taskNode.Graph.questId);
                            }

                            throw;
                        }
                    }
                }
            }
        }


        private QuestBaseNode FindQuestNode(string questId)
        {
            if (_questLookUpDic.TryGetValue(questId, out QuestBaseNode questNode))
            {
                return questNode;
            }

            return null;
        }

        private TaskBaseNode FindTaskNode(string taskId)
        {
            if (_taskLookUpDic.TryGetValue(taskId, out TaskBaseNode taskNode))
            {
                return taskNode;
            }

            return null;
        }

        public QuestState GetQuestState(string questId)
        {
            QuestBaseNode questNode = FindQuestNode(questId);
            if (questNode == null)
            {
                Debug.LogError("无法获取QuestState,questId:" + questId);
                // An unknown id returns Locked, the same value a locked quest gives, so the result
                // alone cannot tell the two apart.
                return QuestState.Locked;
            }

            return questNode.State;
        }


        public QuestState GetTaskState(string taskId)
        {
            TaskBaseNode taskNode = FindTaskNode(taskId);
            if (taskNode == null)
            {
                Debug.LogError("找不到TaskNode,taskId:" + taskId);
                return QuestState.Locked;
            }

            return taskNode.State;
        }

        public void SetQuestState(string questId, QuestState state)
        {
            QuestBaseNode questNode = FindQuestNode(questId);
            if (questNode == null)
            {
                Debug.LogError("找不到QuestNode,questId:" + questId);
                return;
            }

            questNode.State = state;
            
            // Only Locked, Completed and Failed cascade. Locked locks every task, and any other
            // state changes the quest alone.
            if (state == QuestState.Locked)
            {
                foreach (var node in questNode.questGraph.nodes)
                {
                    if (node is TaskBaseNode taskNode)
                    {
                        taskNode.State = QuestState.Locked;
                    }
                }
            }

            // Completed and Failed apply the same rule: tasks still Active become Failed, and
            // tasks in other states keep them.
            if (state == QuestState.Completed)
            {
                foreach (var node in questNode.questGraph.nodes)
                {
                    if (node is TaskBaseNode taskNode)
                    {
                        if (taskNode.State == QuestState.Active)
                        {
                            taskNode.State = QuestState.Failed;
                        }
                    }
                }
            }

            if (state == QuestState.Failed)
            {
                foreach (var node in questNode.questGraph.nodes)
                {
                    if (node is TaskBaseNode taskNode)
                    {
                        if (taskNode.State == QuestState.Active)
                        {
                            taskNode.State = QuestState.Failed;
                        }
                    }
                }
            }
        }

        public void SetTaskState(string taskId, QuestState state)
        {
            TaskBaseNode taskNode = FindTaskNode(taskId);
            if (taskNode == null)
            {
                Debug.LogError("找不到TaskNode,taskId:" + taskId);
                return;
            }

            // Unlike SetQuestState, this changes only this task, with no cascade.
            taskNode.State = state;
        }

        public bool CheckTaskIsMain(string taskId)
        {
            TaskBaseNode taskNode = FindTaskNode(taskId);
            if (taskNode == null)
            {
                // An unknown task id counts as not main, and no error is logged.
                return false;
            }
            
            return taskNode.isMainMission;
        }
    }
}
