using System;

namespace Undying.Service
{
    /// <summary>
    /// Tracked quests and items; the track system assigns the *Impl delegates.
    /// </summary>
    public static class TrackService
    {
        public static Action<string> TrackSkillUnlockConditionImpl;


        public static void TrackSkillUnlockCondition(string skillId)
        {
            TrackSkillUnlockConditionImpl?.Invoke(skillId);
        }
    }
}
