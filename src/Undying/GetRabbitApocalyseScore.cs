/*
 * Action that copies the stored high score from PublicSave's instance into a shared int and then
 * succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class GetRabbitApocalyseScore : Action
    {
        public SharedInt result;
    
        public override TaskStatus OnUpdate()
        {
            result.Value = PublicSave.Instance.highScore_RabbitApocalyse;

            return TaskStatus.Success;
        }
    }
}
