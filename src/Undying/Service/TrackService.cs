using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// Tracking of goals on the HUD (a skill's unlock condition, ...). The track progress system
    /// assigns the hooks: the static one for starting a track, and this asset's own for asking
    /// what is tracked.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Services/TrackService")]
    public class TrackService : BaseService
    {
        public static Action<string> TrackSkillUnlockConditionImpl;

        public Func<string, bool> CheckIsTrackingSkillImpl;

        /// <summary>
        /// Tracks the skill's unlock condition; an empty id stops tracking.
        /// </summary>
        public static void TrackSkillUnlockCondition(string skillId)
        {
            TrackSkillUnlockConditionImpl?.Invoke(skillId);
        }

        public bool CheckIsTrackingSkill(string skillId)
        {
            return CheckIsTrackingSkillImpl != null && CheckIsTrackingSkillImpl(skillId);
        }
    }
}
