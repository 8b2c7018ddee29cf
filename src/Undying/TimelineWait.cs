/*
 * Pauses a timeline at a wait marker and resumes it when a continue event arrives. OnWaitMarker
 * pauses the director on this object and shows the continue tip. Enabling subscribes to the event
 * and disabling disposes the subscription, and each event resumes the director and hides the tip.
 */
using System;
using UnityAtomsCustom;
using Undying.Reactive;
using UnityEngine.Playables;

namespace Undying
{
    using Undying.UI;
    using UnityEngine;

    [RequireComponent(typeof(PlayableDirector))]
    public class TimelineWait : MonoBehaviour
    {
        [SerializeField]
        private VoidEvent CutsceneContinueEvent;
        private PlayableDirector director;
        
        private IDisposable CutsceneContinueEventObserver;

        private void Start()
        {
            director = GetComponent<PlayableDirector>();
        }

        void OnEnable()
        {
            if (CutsceneContinueEvent == null)
            {
                return;
            }

            // Without an assigned event, the director stays paused after a marker until other code
            // resumes it.
            CutsceneContinueEventObserver = CutsceneContinueEvent.AsObservable().Subscribe(OnContinueTrigger);
        }
    
        private void OnDisable()
        {
            CutsceneContinueEventObserver?.Dispose();
        }

        public void OnWaitMarker()
        {
            director.Pause();
            MovieMask.Instance?.ShowContinueTip();
        }

        private void Continue()
        {
            director.Resume();
            MovieMask.Instance?.HideContinueTip();
        }
    
        private void OnContinueTrigger(UnityAtomsCustom.Void a)
        {
            Continue();
        }

        void Update()
        {

        }
    }
}
