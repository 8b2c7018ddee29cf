/*
 * Abstract quest-graph node for a task the player can accept. The task's state is stored in
 * TaskSaveData attached with SetRuntimeData and read and written through StorylineInternalAPI.
 * Without runtime data the task reads as NotStart. Each Process call moves NotStart to InProcess
 * once the input port carries 2. It then writes the state's integer value to the output port so
 * downstream nodes can react. Moving into InProcess or Finish also raises the KeyInfo start or end
 * event with the task id.
 */
using System;
using GraphProcessor;
using Undying.Service;

namespace Undying.Storyline
{
    /// <summary>
    /// 支持接取的任务结点
    /// </summary>
    [ShowInGraph(typeof(QuestGraph))]
    public abstract class TaskBaseNode : TaskGraphNode
    {
        // task's input is accept task (accept when input == 2)
        [Input] [NonSerialized] public int input = 0;
        // task's output is task state
        [Output] [NonSerialized] public int output = 0;
        
        // in graph node is main mission
        public bool isMainMission = false;
        
        // reward item
        public string rewardItemId;
        public int rewardItemCount = 0;
        
        // timeStamp when accept（Total minutes）
        [NonSerialized] public uint time = 0;

        [NonSerialized] public bool error = false;

        // for show
        public string taskId = string.Empty;
        public string description = "输入描述";
        
        public string titleKey = string.Empty;
        
        public string location = string.Empty;
        
        public QuestGraphBase Graph => (QuestGraphBase)graph;

        public string desKey = string.Empty;

        // 运行时数据
        protected TaskSaveData runtimeData;

        // 设置运行时数据
        public void SetRuntimeData(TaskSaveData data)
        {
            // Clear runs before the new data is attached, so a flag such as error does not carry
            // over from the data that was used before.
            Clear();
            this.runtimeData = data;
        }

        #region extend GraphProcessor.BaseNode
        
        protected override QuestState GetState()
        {
            // A node with no save data attached reports NotStart instead of asking the storyline
            // API.
            if (runtimeData == null)
            {
                return QuestState.NotStart;
            }
            return StorylineInternalAPI.GetTaskState(runtimeData);
        }

        protected override void SetState(QuestState state) {
            StorylineInternalAPI.SetTaskState(runtimeData, state);
            
            // temp event for KeyInfo
            if (state == QuestState.Finish) {
                // The event carries only taskId, so listeners identify the task by that string.
                EventService.Trigger("KeyInfo_CheckTaskEnd", taskId);
            }
            
            if (state == QuestState.InProcess) {
                EventService.Trigger("KeyInfo_CheckTaskStart", taskId);
            }
        }

        public override void Clear() {
            error = false;
        }

        public override void Stop() {
            State = QuestState.Stop;
        }

        protected override void Process() {

            switch (State) {
                case QuestState.NotStart:
                    // The value 2 on the input port is what counts as accepting the task; any
                    // other value leaves it waiting in NotStart.
                    if (InputValue == 2) {
                        State = QuestState.InProcess;
                    }
                    break;
                case QuestState.InProcess:
                    break;
                case QuestState.Finish:
                    break;
                case QuestState.Stop:
                    break;
                
            }
            
            // Publishing the state as an int lets connected nodes compare it numerically, for
            // example against the value for Finish.
            OutputValue = (int) State;
        }

        #endregion

        #region Task basically

        public bool _justStart = false;
        #endregion
    }
}
