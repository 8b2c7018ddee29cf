// Stand-in for FMOD's Unity timeline support (namespace FMODUnity): event tracks and clips, whose behaviour plays the clip's event while the clip is playing.
using System;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace FMODUnity
{
    [TrackClipType(typeof(FMODEventPlayable))]
    public class FMODEventTrack : TrackAsset
    {
        /// <summary>The track's mixer settings (whether its events are sound effects or music).</summary>
        public FMODEventMixerBehaviour template = new FMODEventMixerBehaviour();
    }

    /// <summary>A timeline clip that plays one event.</summary>
    [Serializable]
    public class FMODEventPlayable : PlayableAsset, ITimelineClipAsset
    {
        public EventReference EventReference;

        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<FMODEventPlayableBehaviour>.Create(graph);
            playable.GetBehaviour().EventReference = EventReference;
            return playable;
        }
    }

    /// <summary>Starts the event when the clip starts and stops it when the clip stops.</summary>
    public class FMODEventPlayableBehaviour : PlayableBehaviour
    {
        public EventReference EventReference;
        private EventInstance instance;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (instance.isValid()) return;
            instance = RuntimeManager.CreateInstance(EventReference);
            string path = EventReference.Path;
            if (path == null) RuntimeManager.GetEventDescription(EventReference.Guid).getPath(out path);
            bool sfx = path != null && path.StartsWith("event:/SFX", StringComparison.OrdinalIgnoreCase);
            instance.setVolume(sfx ? FMODEventMixerBehaviour.sfxVolume : FMODEventMixerBehaviour.bgmVolume);
            instance.start();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) => Stop();
        public override void OnPlayableDestroy(Playable playable) => Stop();

        private void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default;
        }
    }

    /// <summary>The track mixer; holds the volumes that timeline events play at.</summary>
    public class FMODEventMixerBehaviour : PlayableBehaviour
    {
        public static float sfxVolume = 1f;
        public static float bgmVolume = 1f;

        public bool isSfx;
    }
}
