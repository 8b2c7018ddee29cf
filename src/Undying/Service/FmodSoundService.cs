using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// Sound through FMOD; the sound system assigns the *Impl delegates.
    /// </summary>
    public static class FmodSoundService
    {
        public static Action<Object> RegistSoundInstanceImpl;
        public static Action<Object> UnRegistSoundInstanceImpl;


    }
}
