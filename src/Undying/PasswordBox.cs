/*
 * Saved state for a password box; unlocked is the only extra persisted field.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class PasswordBox : GameActor
    {
        public bool unlocked;
    }
}
