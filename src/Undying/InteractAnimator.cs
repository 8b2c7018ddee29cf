/*
 * Plays a timeline for the length of an interaction; its Duration can serve as the hold time.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class InteractAnimator : MonoBehaviour
    {
        [SerializeField] 
        private PlayableDirector director;

        public float Duration => (float) director.duration;
        
        public void OnInteractStart()
        {
            // Bindings are refreshed on every start, before playback begins.
            TimelineBindService.Bind(director, director.playableAsset as TimelineAsset);
            director.Play();
        }

        public void OnInteractFinish()
        {
            director.Stop();
        }

        public void OnInteractCancel()
        {
            director.Stop();
        }
    }
}
