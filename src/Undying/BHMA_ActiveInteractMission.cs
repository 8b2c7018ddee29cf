/*
 * Mission task that activates the interact mission with this id when it starts.
 */
using Undying;

namespace Undying
{
    public class BHMA_ActiveInteractMission : BHMA_Base 
    {
        public string id;
        public override void OnStart()
        {
            InteractableMissionCore.instance.ActiveInteractMission(id);
        }
    }
}
