/*
 * Drives a PlayableDirector by hand each LateUpdate. Time advances by a capped, speed-scaled frame
 * delta and playback stops at the end.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TimelineUpdater : MonoBehaviour
{
    PlayableDirector _director;
    public float DeltaTime { get; private set; }

    void Start()
    {
        _director = GetComponent<PlayableDirector>();
        _director.timeUpdateMode = DirectorUpdateMode.Manual;//initialized from script.我们自己执行PlayableDirector.Evaluate()逻辑
    }

    void LateUpdate()
    {
        //状态正在Playing
        if (_director.state == PlayState.Playing)
        {
            DeltaTime = Time.deltaTime;
            //重要！PlayableDirector播放过程中，Graph的物体active状态被改变可能会导致PlayableBinding出错，所以执行Evaluate后Succeeded为false
            if (DeltaTime > 0.05f) DeltaTime = 0.05f;
            DeltaTime *= (float)_director.playableGraph.GetRootPlayable(0).GetSpeed();//特别注意速度也要扩增
            // Example: a 0.1 s frame at speed 2 is capped to 0.05 and scaled to 0.1. The clamp
            // keeps time within 0 to duration, so the end check below can fire.
            _director.time = Mathf.Clamp((float)(_director.time + DeltaTime), 0, (float)_director.duration);
            _director.Evaluate();
            if (_director.time >= _director.duration)
            {
                _director.Stop();
            }
        }
    }
}
