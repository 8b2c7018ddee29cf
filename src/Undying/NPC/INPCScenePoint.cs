namespace Undying.NPC
{
    /// <summary>
    /// A point placed in a scene for the NPCs (where one appears, where one acts).
    /// </summary>
    public interface INPCScenePoint
    {
    }
}
