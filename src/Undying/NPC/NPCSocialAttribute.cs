/*
 * Social attribute registered under "social"; Init ignores its data, so it holds no state.
 */
namespace Undying.NPC
{
    public class NPCSocialAttribute : INPCAttribute
    {
        public string GetName()
        {
            return "social";
        }

        public void Init(INPCData data)
        {
        }
    }
}
