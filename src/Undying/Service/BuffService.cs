/*
 * Static facade for buff operations. Each public method forwards its arguments unchanged to the
 * matching public static delegate field, so the real behaviour lives wherever those *Impl fields
 * are assigned. None of the wrappers checks for an unassigned delegate. Each *Impl must therefore
 * be set before its wrapper is first called, otherwise the invocation throws
 * NullReferenceException.
 */
using System;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

namespace Undying.Service
{
    public static class BuffService
    {
        /// <summary>
        /// These are plain public static fields. Any later assignment replaces the implementation
        /// for every caller at once, and setting one back to null makes its wrapper throw.
        /// </summary>
        public static Func<string, ICharacterBuff> GetBuffInstanceImpl;
        public static Action<IBuffOwner> RegisterBuffOwnerImpl;
        public static Action<IBuffOwner> UnregisterBuffOwnerImpl;
        /// <summary>
        /// Takes no arguments, so the value is whatever the assigned implementation reports at the
        /// moment of the call.
        /// </summary>
        public static Func<float> GetPoisonDamagePercentOfWeaponImpl;
        public static Action<PlayerCharacter, ICharacterBuff> AddCharacterBuffImpl;
        public static Action<PlayerCharacter, ICharacterBuff> RemoveCharacterBuffImpl;
        /// <summary>
        /// Removes by id string rather than by instance, unlike RemoveCharacterBuffImpl.
        /// </summary>
        public static Action<PlayerCharacter, string> RemoveCharacterBuffByBuffIdImpl;

        public static ICharacterBuff GetBuffInstance(string buffId)
        {
            return GetBuffInstanceImpl(buffId);

        }

        public static void RegisterBuffOwner(IBuffOwner buffOwner)
        {
            RegisterBuffOwnerImpl(buffOwner);
        }

        public static void UnregisterBuffOwner(IBuffOwner buffOwner)
        {
            UnregisterBuffOwnerImpl(buffOwner);
        }

        public static float GetPoisonDamagePercentOfWeapon()
        {
            return GetPoisonDamagePercentOfWeaponImpl();
        }

        public static void AddCharacterBuff(PlayerCharacter character, ICharacterBuff buff)
        {
            AddCharacterBuffImpl(character, buff);
        }

        public static void RemoveCharacterBuff(PlayerCharacter character, ICharacterBuff buff)
        {
            RemoveCharacterBuffImpl(character, buff);
        }

        public static void RemoveCharacterBuffByBuffId(PlayerCharacter character, string buffId)
        {
            RemoveCharacterBuffByBuffIdImpl(character, buffId);
        }
    }

}
