/*
 * Plain data pairing a skill id with a level.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Undying.GameCharacter;
using Undying.GameSystem;
using static Undying.GameUI;
using Undying.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    public class SkillChooseOption
    {
        public string SkillId;
        public int Level;
    }
}
