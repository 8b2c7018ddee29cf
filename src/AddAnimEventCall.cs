/*
 * Makes each animation clip of this object's Animator controller fire AnimationComplate at its
 * end, and relays that event to the callback given to SetCallBack. Start adds the events, skipping
 * clips that already have one, and RemoveAllEvent strips them again.
 */
using UnityEngine;
using System;

public class AddAnimEventCall : MonoBehaviour {

    private Action _callback;
    private AnimationClip[] clips;

    public void SetCallBack(Action call)
    {
        _callback = call;
    }

    public void Start()
    {
        RuntimeAnimatorController c = GetComponent<Animator>().runtimeAnimatorController;
        clips = c.animationClips;
        for (int i = 0; i < clips.Length; i++)
        {
            if (Array.Exists(clips[i].events, e => e.functionName == "AnimationComplate"))
            {
                continue;
            }
            // The event time equals the clip length, so it fires when the clip finishes.
            clips[i].AddEvent(GenerateEvent(clips[i].length, "AnimationComplate"));
        }
    }

    public void RemoveAllEvent()
    {
        // Before Start has run there are no clips to clean.
        if (clips == null)
        {
            return;
        }
        for (int i = 0; i < clips.Length; i++)
        {
            clips[i].events = Array.FindAll(clips[i].events, e => e.functionName != "AnimationComplate");
        }
    }

    private AnimationEvent GenerateEvent(float time, string func)
    {
        AnimationEvent ae = new AnimationEvent
        {
            time = time,
            functionName = func
        };
        return ae;
    }

    /// <summary>
    /// Unity calls this by name from the added event; with no callback set it does nothing.
    /// </summary>
    private void AnimationComplate()
    {
        if (_callback != null)
        {
            _callback();
        }
    }
}
