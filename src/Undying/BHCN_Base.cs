/*
 * Base conditional that hides the inherited user with an NPCController taken from the task's
 * GameObject on first access and cached once found.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHCN_Base : Conditional
    {
        private NPCController _user;
        public new NPCController user
        {
            get
            {
                if (_user == null)
                {
                    _user = this.GetComponent<NPCController>();
                }
                return _user;
            }
        }
    }
}
