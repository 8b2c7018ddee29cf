using System;

namespace Undying.Service
{
    /// <summary>
    /// The FMOD sound instances alive in the game; the sound system assigns the *Impl delegates
    /// and keeps them.
    /// </summary>
    public static class FmodSoundService
    {
        public static Action<object> RegistSoundInstanceImpl;
        public static Action<object> UnRegistSoundInstanceImpl;
    }
}
