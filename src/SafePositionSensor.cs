/*
 * On each physics step, asks a SafePositionTool for a spot away from nearby enemies and stores it
 * as SafePosition. The search is centred on this object or on the main player. The configured
 * state is set while this object is within aroundDistance of that spot, and Value is always false.
 */
using UnityEngine;
using Undying.Service;

public class SafePositionSensor : AIBasicSensor
{
    [SerializeField]
    bool drawGizmos;
    [SerializeField]
    float aroundDistance = 1f;
    [SerializeField]
    float minDistance = 1f;

    [SerializeField]
    string state;
    [SerializeField]
    CenterType centerType = CenterType.Self;

    public Vector3 SafePosition { get; private set; }

    SafePositionTool safePositionTool;

    public override bool Value => false;

    void Start()
    {
        // minDistance becomes the tool's shortest move length and is read only here, so later
        // changes to the field do not reach the tool.
        safePositionTool = new SafePositionTool(minDistance);
    }

    //绕玩家位置动态更新。
    void FixedUpdate()
    {
        if(Agent==null)
            return;

        var center = transform.position;
        switch (centerType)
        {
            case CenterType.Self:
                center = transform.position;
                break;
            case CenterType.MainPlayer:
                center = GetMainPlayerPosition();
                break;
        }
        // The result flag is ignored. When no spot is found, the tool returns the center itself,
        // so with CenterType.Self the gap is zero and the state is set.
        safePositionTool.Find(center, out var safePosition);
        SafePosition = safePosition;

        if (CheckAroundSafePosition())
        {
            Agent.States.SetState(state, 1f);
        }
        else
        {
            Agent.States.RemoveState(state);
        }
    }
    //检查逃离玩家是否超过安全距离
    public bool CheckAroundSafePosition()
    {
        var gap = transform.position - SafePosition;
        return gap.magnitude < aroundDistance;
    }

    void OnDrawGizmos()
    {
        if (drawGizmos)
        {
            Gizmos.DrawLine(transform.position, SafePosition);
            Gizmos.DrawSphere(SafePosition, 0.1f);
        }
    }

    Vector3 GetMainPlayerPosition()
    {
        var mainPlayer = CharacterService.GetMainPlayer();
        if (mainPlayer == null)
        {
            return transform.position;
        }

        return mainPlayer.Position;
    }

    public enum CenterType
    {
        Self,
        MainPlayer
    }
}
