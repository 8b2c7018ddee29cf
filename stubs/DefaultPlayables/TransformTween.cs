// Stand-in for the timeline's Transform Tween sample playables (global namespace): a track bound to a Transform whose clips move it from a start to an end location.
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackClipType(typeof(TransformTweenClip))]
public class TransformTweenTrack : TrackAsset
{
}

[Serializable]
public class TransformTweenClip : PlayableAsset, ITimelineClipAsset
{
    public ExposedReference<Transform> startLocation;
    public ExposedReference<Transform> endLocation;

    public ClipCaps clipCaps => ClipCaps.None;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TransformTweenBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        var resolver = graph.GetResolver();
        behaviour.startLocation = startLocation.Resolve(resolver);
        behaviour.endLocation = endLocation.Resolve(resolver);
        return playable;
    }
}

/// <summary>Puts the bound Transform between the start and end locations by the clip's elapsed share.</summary>
public class TransformTweenBehaviour : PlayableBehaviour
{
    public Transform startLocation;
    public Transform endLocation;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var target = playerData as Transform;
        if (target == null || startLocation == null || endLocation == null) return;
        var duration = playable.GetDuration();
        var t = duration > 0d && duration < double.MaxValue ? (float)(playable.GetTime() / duration) : 1f;
        t = Mathf.Clamp01(t);
        target.position = Vector3.Lerp(startLocation.position, endLocation.position, t);
        target.rotation = Quaternion.Slerp(startLocation.rotation, endLocation.rotation, t);
    }
}
