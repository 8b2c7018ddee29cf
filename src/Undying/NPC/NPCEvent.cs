/*
 * Event kinds for an NPC behavior's lifecycle, plus a struct that pairs a kind with optional
 * behavior data.
 */
namespace Undying.NPC
{
    public enum NPCEventType
    {
        /// <summary>
        /// 开始执行NPC行为
        /// </summary>
        Start,
        /// <summary>
        /// 执行NPC行为
        /// </summary>
        Execute,
        /// <summary>
        /// 执行NPC行为中断
        /// </summary>
        Interrupt,
        /// <summary>
        /// 执行NPC行为失败
        /// </summary>
        Failure,
    }

    public struct NPCEvent
    {
        public NPCEventType Type;
        /// <summary>
        /// Data cannot change after construction while Type can still be reassigned; since this is
        /// a struct, each copy carries its own Type.
        /// </summary>
        public readonly INPCBehaviorData Data;

        public NPCEvent(NPCEventType type, INPCBehaviorData data)
        {
            this.Type = type;
            this.Data = data;
        }
    }
}
