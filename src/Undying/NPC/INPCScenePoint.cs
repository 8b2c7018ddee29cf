namespace Undying.NPC
{
    /// <summary>
    /// A point placed in a scene for NPCs (where they spawn or act).
    /// </summary>
    public interface INPCScenePoint
    {
    }
}
