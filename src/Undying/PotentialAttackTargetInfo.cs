/*
 * Serializable record holding the reason a character became a potential attack target.
 */
using System;
using Undying;
using Undying.GameCharacter;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class PotentialAttackTargetInfo
    {
        public BecomeTargetReasonType becomeTargetReason;
    }
}
