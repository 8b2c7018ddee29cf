/*
 * Serializable data for unlocking a skill: a counter ID, a required count and a description term,
 * all read-only from code.
 */
using System;
using UnityEngine;
using Undying.Actor;
using Undying.Service;

namespace Undying
{
    [Serializable]
    public class SkillUnlockCondition : ISkillCondition
    {
        [SerializeField] private string counterId;
        [SerializeField] private int unlockCount;
        [SerializeField] private string conditionTerm;
        
        public string DescriptionTerm => conditionTerm;

        public string CounterId => counterId;

        public int UnlockCount => unlockCount;
    }
}
