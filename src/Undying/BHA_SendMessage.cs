/*
 * On each update, passes the shared message to user.SendMessage when it is non-empty, and always
 * reports success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_SendMessage : BHA_Base
    {
        public SharedString _message;

        public override TaskStatus OnUpdate()
        {
            if (!string.IsNullOrEmpty(_message.Value))
            {
                user.SendMessage(_message.Value);
            }

            return TaskStatus.Success;
        }
    }
}
