/*
 * Plain data that pairs an integer Time with a behaviour name.
 */
namespace Undying.NPC
{
    public class NPCTodo
    {
        public int Time;
        public string BehaviourName;
    }
}
