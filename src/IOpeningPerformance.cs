using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Something opened with an animation (a lock, a car, an ore).
/// </summary>
public interface IOpeningPerformance
{
    void StopPlayOpeningAnimation();
    Transform model { get; }
    void PlayOpeningAnimation();
    PlayableDirector openingAnimate { get; }
    bool NeedAnimation { get; }
    void SetModel();
    void BindingTimeline(object timeline);
}
