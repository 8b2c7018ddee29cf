/*
 * Wraps fixed FMOD event paths in named play calls. The menu highlight plays flat through
 * PlayOneShot2D, and the others play once at a given world position through PlayOneShot.
 */
using Undying.Sound;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The game's common sound effects by what they are for.
    /// </summary>
    public static class SoundsManager
    {
        private const string MenuHighLight = "event:/SFX/UI/MenuHighlight";
        private const string Hurt = "event:/VO/NPC/Male/Male_Hurt";
        private const string Trap = "event:/SFX/Weapons/Trap_Setup";
        private const string MomDie = "event:/VO/NPC/Female/Female_Died";
        private const string GlassBreak = "event:/SFX/Generic/Glass Break";

        public static void PlayMenuHighLightSound()
        {
            // With no volume argument, the default -1 makes SoundPlayer use the effects volume.
            SoundPlayer.PlayOneShot2D(MenuHighLight);
        }

        public static void PlayHurtSound(Vector3 position)
        {
            // Each call creates, starts and releases its own instance, so overlapping calls
            // overlap their sounds.
            SoundPlayer.PlayOneShot(Hurt, position);
        }

        public static void PlayTrapSound(Vector3 position)
        {
            SoundPlayer.PlayOneShot(Trap, position);
        }

        public static void PlayMomDieSound(Vector3 position)
        {
            SoundPlayer.PlayOneShot(MomDie, position);
        }

        public static void PlayGlassBreakSound(Vector3 position)
        {
            SoundPlayer.PlayOneShot(GlassBreak, position);
        }
    }
}
