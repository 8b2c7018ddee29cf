using System;

namespace Undying
{
    /// <summary>
    /// The set of animation players a platform keeps for the main characters' work on it (set in
    /// the scene; nothing reads it yet).
    /// </summary>
    [Serializable]
    public class MainCharacterAnimationPlayers
    {
    }
}
