using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A group of skills of one ability: the basic skills, then the advanced ones.
    /// </summary>
    public interface ISkillGroup
    {
        string GroupId { get; }

        Sprite Icon { get; }

        IEnumerable<ISkill> BasicSkills { get; }

        IEnumerable<ISkill> AdvancedSkills { get; }
    }
}
