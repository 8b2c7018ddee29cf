/*
 * Loops a PlayableDirector between the times of two signal markers. While looping is on, each
 * OnLoopEnd call sets the director time to the loopStart marker and counts a pass; in Count mode,
 * looping stops once loopNumber passes are reached. StopLoop clears looping, then either jumps to
 * the loopEnd marker or waits until the director is no longer playing. Marker times are searched
 * on every use, in the first SignalTrack and in the timeline's marker track.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class TimelineLooper : MonoBehaviour
    {
        [SerializeField] private PlayableDirector director;
        [SerializeField] private SignalAsset loopStart;
        [SerializeField] private SignalAsset loopEnd;

        [SerializeField] private LoopMode loopMode;
        [SerializeField] private int loopNumber;

        /// <summary>
        /// Set by StartLoop; cleared by StopLoop or when the count is reached.
        /// </summary>
        private bool looping;
        private int loopCounter;

        public bool Looping => looping;

        public void StartLoop()
        {
            this.looping = true;
            this.loopCounter = 0;
        }

        /// <summary>
        /// Returns UniTaskVoid, so callers cannot await the wait branch.
        /// </summary>
        public async UniTaskVoid StopLoop(bool jumpToLoopEnd = true)
        {
            this.looping = false;
            if (jumpToLoopEnd)
            {
                var time = GetLoopEndTime();
                // If no loopEnd marker is found, GetLoopEndTime returns 0 and this rewinds to the
                // beginning.
                this.director.time = time;
            }
            else
            {
                while (this.director.state == PlayState.Playing)
                {
                    // Yields repeatedly until the director leaves the Playing state.
                    await Task.Yield();
                }
            }
        }


        public void OnLoopStart()
        {
        }

        public void OnLoopEnd()
        {
            if (this.looping)
            {
                var time = GetLoopStartTime();
                this.director.time = time;
                // Example: with loopNumber 3 in Count mode, the third call still jumps back and
                // then clears looping, so the section plays four times before playback moves past
                // it.
                this.loopCounter++;

                if (this.loopMode == LoopMode.Count && this.loopCounter >= this.loopNumber)
                {
                    this.looping = false;
                }
            }
        }

        public void SetLoopNumber(int value)
        {
            loopNumber = value;
        }

        private float GetLoopStartTime()
        {
            var list = new List<IMarker>();
            // Only the first SignalTrack is searched. A playable asset that is not a TimelineAsset
            // gives null here, and the list stays empty.
            var track = (director.playableAsset as TimelineAsset)?.GetOutputTracks().OfType<SignalTrack>()
                .FirstOrDefault();
            if (track != null)
            {
                var markers = track.GetMarkers().ToArray();
                list.AddRange(markers);
            }

            var markerTrack = (director.playableAsset as TimelineAsset)?.markerTrack;
            if (markerTrack != null)
            {
                var markers = markerTrack.GetMarkers().ToArray();
                list.AddRange(markers);
            }

            // Signal track markers are checked before marker track ones, so they take priority.
            // Returns 0 when loopStart is not found.
            foreach (var item in list)
            {
                if (item is SignalEmitter signal)
                {
                    if (signal.asset == loopStart)
                    {
                        return (float)signal.time;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Searches the first signal track and then the timeline marker track, as GetLoopStartTime
        /// does; returns 0 when no loopEnd signal is found.
        /// </summary>
        private float GetLoopEndTime()
        {
            var track = (director.playableAsset as TimelineAsset)?.GetOutputTracks().OfType<SignalTrack>()
                .FirstOrDefault();
            var arr = ((track as TrackAsset)?.GetMarkers() ?? new IMarker[0])
                .Concat((director.playableAsset as TimelineAsset)?.markerTrack?.GetMarkers() ?? new IMarker[0]);
            foreach (var item in arr)
            {
                // Markers that are not SignalEmitters are skipped.
                if (item is SignalEmitter signal && signal.asset == loopEnd)
                {
                    return (float)signal.time;
                }
            }

            return 0;
        }
    }
}
