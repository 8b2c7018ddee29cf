/*
 * Timeline track holding DialogClips, bound to the actor's Transform.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Undying
{
    [TrackClipType(typeof(DialogClip))]
    [TrackBindingType(typeof(Transform))]
    public class DialogTrack : TrackAsset
    {
    }
}
