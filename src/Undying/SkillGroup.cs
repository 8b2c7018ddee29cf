/*
 * Component that exposes inspector-assigned basic and advanced skill handlers as ISkill sequences.
 * The group ID is the GameObject's name, so renaming the object changes the ID.
 * FormerlySerializedAs keeps data saved under the old field name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class SkillGroup : MonoBehaviour, ISkillGroup
    {
        [FormerlySerializedAs("includeSkills")] [SerializeField] private SkillHandler[] includeBasicSkills;
        [SerializeField] private SkillHandler[] includeAdvancedSkills;
        [SerializeField] private Sprite icon;

        public IEnumerable<ISkill> BasicSkills => includeBasicSkills;
        public IEnumerable<ISkill> AdvancedSkills => includeAdvancedSkills;
        
        public string GroupId => gameObject.name;

        public Sprite Icon => icon;
    }
}
