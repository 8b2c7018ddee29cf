/*
 * Shows a localized subtitle when a timeline clip starts, then hides it or hands it to a dialogue
 * pause when the clip stops. SubtitlesTrack binds a Transform, each SubtitleClip builds a
 * SubtitleBehaviour from its template, and the behaviour finds the HUD_Subtitle on the bound
 * object each frame.
 */
using System;
using UnityEngine;
using FMODUnity;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying.TimelineExtension.Subtitles
{
    [Serializable]
    public class SubtitleBehaviour : PlayableBehaviour
    {
        public string term;
        public bool hasToPause;
        
        bool _clipPlayed = false;
        PlayableDirector _director;
        HUD_Subtitle usedUICom;

        public override void OnPlayableCreate(Playable playable)
        {
            // The graph's resolver is the director that plays it, kept for the pause event.
            _director = playable.GetGraph().GetResolver() as PlayableDirector;
        }
        
        public override void OnGraphStart(Playable playable)
        {
        }
        
        public override void ProcessFrame(Playable playable, FrameData info, object playerData){
            Transform uiObject = playerData as Transform;
            
			usedUICom = GetSubtitleComponent(uiObject);
            // The flag is set once and never cleared, so the text is shown only on the first frame
            // the clip has weight. In edit mode the flag is still set, but the UI is not touched.
            if (!_clipPlayed && info.weight > 0f)
            {
                if (Application.isPlaying)
                {
                    Debug.Log("显示字幕:" + term);
                    usedUICom.Setup(Language.GetTheTranslation(term), 64, false, 0f, 0f);
                    usedUICom.Show();
                }
                _clipPlayed = true;
            }
        }
        
        private static HUD_Subtitle GetSubtitleComponent(Transform uiObject)
        {
            // A null binding falls back to HUD_Subtitle.Instance.
            return uiObject != null ? uiObject.GetComponent<HUD_Subtitle>() : HUD_Subtitle.Instance;
        }
        
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (Application.isPlaying)
            {
                if (_clipPlayed)
                {
                    // A pausing clip leaves the subtitle on screen and passes it, with the
                    // director, in a DialoguePauseEvent instead of hiding it.
                    if (hasToPause)
                    {
                        EventBus.EventBusSystem.Instance.Publish(new DialoguePauseEvent(){Director = _director, Bubble = null, subtitle = usedUICom});
                    }
                    else
                    {
                        usedUICom.Hide();
                    }
                }
            }
        }
    }

    public class SubtitleClip : PlayableAsset, ITimelineClipAsset
    {
        public SubtitleBehaviour template = new SubtitleBehaviour();
        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Create clones the template, so the clip's fields become the behaviour's starting
            // values.
            var playable = ScriptPlayable<SubtitleBehaviour>.Create(graph, template);
            return playable;
        }
    }

    [TrackClipType(typeof(SubtitleClip))]
    [TrackBindingType(typeof(Transform))]
    public class SubtitlesTrack : PlayableTrack
    {
        public SubtitlesTrack()
        {
        }
    }
}
