/*
 * Sets the configured agent state while this object's facing and the main player's facing, both
 * flattened onto the horizontal plane, differ by less than alignAngle degrees. Otherwise it
 * removes the state.
 */
using UnityEngine;
using Undying.Service;

public class RotationAlignMainPlayerSensor : AIBasicSensor
{
    [SerializeField]
    float alignAngle = 5f;
    [SerializeField]
    string state = "RotationAlignMainPlayer";

    public bool IsAlign { get; private set; }

    public override bool Value => IsAlign;

    void Update()
    {
        var forward = transform.forward;
        forward.y = 0;

        var mainPlayer = CharacterService.GetMainPlayer();
        // Without a main player, the state and IsAlign keep their last values.
        if (mainPlayer == null)
        {
            return;
        }

        var mainPlayerForward = mainPlayer.GetTransform().forward;
        mainPlayerForward.y = 0;

        var angle = Vector3.Angle(forward, mainPlayerForward);

        IsAlign = angle < alignAngle;
        if (IsAlign)
        {
            Agent.States.SetState(state, 1f); 
        }
        else
        {
            Agent.States.RemoveState(state);
        }
    }
}
