/*
 * Invokes a UnityEvent each time more than gameTimeDelay game seconds have passed since the last
 * invocation. It polls in FixedUpdate, but only after the save has loaded. Unless skipFirst is
 * set, it also fires once on the first tick after initialization.
 */
using System;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter.Player;
using UnityEngine;
using UnityEngine.Events;
using Undying.Service;

public class GameTimer : MonoBehaviour
{
    [SerializeField] private float gameTimeDelay;
    [SerializeField] private bool skipFirst;
    [SerializeField] private UnityEvent onOverTimeEvent;

    private uint _lastUpdateTimeStamp;
    private bool _initialized;
    private bool _firstHit;

    /// <summary>
    /// The async Start yields until SaveService.SaveLoaded is true, so the baseline timestamp comes
    /// from the loaded game time.
    /// </summary>
    private async void Start()
    {
        while (!SaveService.SaveLoaded)
        {
            await Task.Yield();
        }
        _lastUpdateTimeStamp = TimeService.GetGameTotalSeconds();
        _initialized = true;
    }

    public void FixedUpdate()
    {
        if (!_initialized)
        {
            return;
        }
        
        var currentTime = TimeService.GetGameTotalSeconds();

        // Without skipFirst, the first tick fires at once and resets the baseline, and the next
        // firing is timed from that moment.
        if (!skipFirst && !_firstHit)
        {
            _firstHit = true;
            OnTimeHit(currentTime);
            return;
        }
        
        // The comparison is strict. With a delay of 60 and a last stamp of 100, the event fires at
        // 161, not at 160. The operands are uint, so a current time below the stamp wraps around
        // to a very large difference.
        if (currentTime - _lastUpdateTimeStamp > gameTimeDelay)
        {
            OnTimeHit(currentTime);
        }
    }

    void OnTimeHit(uint currentTime)
    {
        // The baseline moves to the time of the hit rather than advancing by the delay, so time
        // past the threshold is not carried over.
        _lastUpdateTimeStamp = currentTime;
        onOverTimeEvent?.Invoke();
    }
}
