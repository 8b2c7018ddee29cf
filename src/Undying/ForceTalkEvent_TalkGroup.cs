/*
 * An event that carries an NPCData_TalkGroup under the fixed name "ForceTalkEvent_TalkGroup".
 */
using Undying;

namespace Undying {
public class ForceTalkEvent_TalkGroup :Event<NPCData_TalkGroup>
{
    public override string Name => "ForceTalkEvent_TalkGroup";

    public ForceTalkEvent_TalkGroup(NPCData_TalkGroup arg1) : base(arg1)
    {
    }
}
}
