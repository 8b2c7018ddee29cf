using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A skill a character can learn, up to a level.
    /// </summary>
    public interface ISkill
    {
        string SkillId { get; }

        string SkillName { get; }

        Sprite Icon { get; }

        int MaxLevel { get; }

        bool EnterPoolWhenCodyIsMainPlayer { get; }

        string GetDescription(int level);

        IEnumerable<string> GetConditionDescriptions();
    }
}
