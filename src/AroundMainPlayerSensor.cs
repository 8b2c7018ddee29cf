/*
 * Measures the horizontal distance from this object to the main player each frame and sets two
 * independent agent states: one when closer than aroundMainPlayerDistance, one when farther than
 * tooFarFromMainPlayerDistance. Between the thresholds, 0.7 to 5 with the defaults, both states
 * are removed.
 */
using SGoap;
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class AroundMainPlayerSensor : AIBasicSensor
{
    [SerializeField] private float aroundMainPlayerDistance = 0.7f;
    [SerializeField] private float tooFarFromMainPlayerDistance = 5f;
    [SerializeField] private string aroundMainPlayerState = "AroundMainPlayer";
    [SerializeField] private string tooFarFromMainPlayerState = "TooFarFromMainPlayer";

    private float currentDistance;

    public bool AroundMainPlayer { get; private set; }
    public bool TooFarFromMainPlayer { get; private set; }
    public override bool Value => AroundMainPlayer;

    private void Update()
    {
        AroundMainPlayer = CheckAroundMainPlayer();
        if (AroundMainPlayer)
        {
            Agent.States.SetState(aroundMainPlayerState, 1f);
        }
        else
        {
            Agent.States.RemoveState(aroundMainPlayerState);
        }

        TooFarFromMainPlayer = CheckTooFarFromMainPlayer();
        if (TooFarFromMainPlayer)
        {
            Agent.States.SetState(tooFarFromMainPlayerState, 1f);
        }
        else
        {
            Agent.States.RemoveState(tooFarFromMainPlayerState);
        }
    }

    private bool CheckAroundMainPlayer()
    {
        currentDistance = GetTheDistanceToMainPlayer();
        // The comparison is strict, so a distance of exactly 0.7 is not around the player.
        return currentDistance < aroundMainPlayerDistance;
    }

    private bool CheckTooFarFromMainPlayer()
    {
        currentDistance = GetTheDistanceToMainPlayer();
        return currentDistance > tooFarFromMainPlayerDistance;
    }

    private Vector3 GetMainPlayerPosition()
    {
        var mainPlayer = CharacterService.GetMainPlayer();
        if (mainPlayer == null)
        {
            // With no main player the distance becomes zero, so the agent counts as around the
            // player and never as too far.
            return transform.position;
        }

        return mainPlayer.Position;
    }

    private float GetTheDistanceToMainPlayer()
    {
        var offset = transform.position - GetMainPlayerPosition();
        // Height is ignored: an offset of 4 across and 3 up gives a distance of 4, not 5.
        offset.y = 0f;
        return offset.magnitude;
    }
}
