using System;
using GraphProcessor;

namespace Undying.Storyline
{
    /// <summary>
    /// A node of the quest graphs whose state (a QuestState) is kept by the storyline: the
    /// subclasses say where it is read and written. Its input and output ports carry states as
    /// numbers.
    /// </summary>
    [Serializable]
    public abstract class TaskGraphNode : BaseNode
    {
        [Output] [NonSerialized] public int outputValue;

        public QuestState State
        {
            get => GetState();
            set => SetState(value);
        }

        protected abstract QuestState GetState();

        protected abstract void SetState(QuestState state);

        /// <summary>
        /// The value reaching the node's "input" port.
        /// </summary>
        protected int InputValue => GetInputValue<int>("input");

        /// <summary>
        /// The value the node gives downstream, on its "output" port when it has one.
        /// </summary>
        protected int OutputValue
        {
            get => outputValue;
            set
            {
                outputValue = value;
                var output = GetType().GetField("output");
                if (output != null && output.FieldType == typeof(int))
                {
                    output.SetValue(this, value);
                }
            }
        }

        /// <summary>
        /// Resets the node's per-run flags.
        /// </summary>
        public virtual void Clear()
        {
        }

        public virtual void Stop()
        {
        }
    }
}
