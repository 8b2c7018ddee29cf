using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A skill a character can learn and use.
    /// </summary>
    public interface ISkill
    {
        string SkillId { get; }
        bool EnterPoolWhenCodyIsMainPlayer { get; }
        Sprite Icon { get; }
    }
}
