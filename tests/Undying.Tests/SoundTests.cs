/*
 * Checks that a cutscene's FMOD music, started through its timeline listener, is released both
 * when playback stops and when the listener's object is destroyed. The helper reads the listener's
 * private event handle by reflection, so each test can ask that handle afterwards whether it is
 * still valid.
 */
using System.Reflection;
using FMOD.Studio;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class SoundTests : EngineTest
    {
        // A cutscene's music started by its timeline listener; returns the listener and its event.
        static (FMODTimelineListener, EventInstance) StartTimelineMusic()
        {
            var listener = new GameObject("Cutscene").AddComponent<FMODTimelineListener>();
            SetField(listener, "_themeId", "event:/Music/Cutscene");
            listener.OnStartPlaying();
            var music = (EventInstance)typeof(FMODTimelineListener).GetField("timelineFmod", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(listener);
            return (listener, music);
        }

        [Fact]
        public void StoppingATimelinesMusicFreesItsEvent()
        {
            var (listener, music) = StartTimelineMusic();

            listener.OnStopPlaying();

            Assert.False(music.isValid());
        }

        [Fact]
        public void ATimelinesMusicIsFreedWhenItsObjectGoes()
        {
            var (listener, music) = StartTimelineMusic();

            Object.Destroy(listener.gameObject);
            // Object.Destroy only takes effect after the current frame, so one step runs before
            // the handle is checked.
            StandIn.Engine.Step();

            Assert.False(music.isValid());
        }
    }
}
