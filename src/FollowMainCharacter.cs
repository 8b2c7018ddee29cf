/*
 * Moves an enemy toward the shared target transform by path finding while playing the run
 * animation, and keeps running until the shared attack flag is set. OnStart reads distance
 * settings, starts an initial path and subscribes to the enemy's callbacks, while ExitState
 * unsubscribes and restores animation and rotation. About every 0.2 s the distance to the target
 * is checked: following starts beyond _moveDistance and ends within _arrivedDistance. Catch, hurt,
 * stop and lose events set _interrupt, so the next update fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Service;
using UnityEngine;
using SF;
using Undying;
using UnityEngine.AI;
using DG.Tweening;
using Undying.GameCharacter.Enemy;

public class FollowMainCharacter : BHA_PlayAnima
{
    public float _timeCheckDetourInterval = 0.2f;
    public float _timeMoveToInterval = 1.5f;

    STimer _timerForRestartDetour = new STimer();
    STimer _timerForMoveToInterval = new STimer();

    [Header("极限贴近距离，所有攻击《这个")]
    public float _arrivedDistance = 0.5f;
    public float _moveDistance = 3.5f;
    public SharedTransform _targetTrans;

    /// <summary>
    /// Index into the user's move data choosing speed and path settings; a negative index keeps the
    /// current path settings.
    /// </summary>
    public SharedInt _speedIndexMove;
    public SharedBool _isAtk;

    STimer _timerForChangeStep = new STimer();

    float[] _blendTargets = new float[] { 0f, 0.5f, 1f };

    public float minTimeChangeStep = 3f;
    public float maxTimeChangeStep = 6f;
    float _currentBlend = 0f;
    string _fullAnimationName;
    float rotateOffset = 0f;
    Vector2 distanceCtrl;
    [Header("DistanceCtrl")]
    int direct = -1;

    bool _interrupt = false;
    public override void OnAwake()
    {
        RunAnimSetting();
    }

    public override void OnStart()
    {
        distanceCtrl = user.GetEnemyData().DistanceCtrl;
        SetRotateDirect();
        SetRotateOffset();

        if (_targetTrans.Value != null)
            enter_move_to();
        // Subscribed on each start and removed in ExitState, which can run twice (after an event
        // and again in OnEnd); removing a handler that is not present leaves the delegate
        // unchanged.
        user._enemyCallbacks += EnemyEventsHandler;
        _interrupt = false;
        PlayAnima("run");
    }

    public override void OnEnd()
    {
        ExitState();

        base.OnEnd();
    }

    void ExitState()
    {
        user._enemyCallbacks -= EnemyEventsHandler;
        if (user.GetEnemyData().EnemyType == EnemyType.Ranger)
        {
            user.legControl.SetWeight(0);
            user.AnimatorProxy.animator.Play("aim", 1);
        }
        user.Locomotion.StopRotYTo();
    }

    private void start_path_find(Vector3 targetPos, int index, float stopDis = 0, bool autoRotate = true)
    {
        if (index >= 0)
        {
            // Move data is read as speed followed by two path settings; the speed is scaled by
            // MoveSpeedScale, so a speed of 4 with scale 0.5 gives 2.
            var movaData = user.GetMoveData(index);
            var speed = movaData[0] * user.GetComponent<IEnemyController>().MoveSpeedScale;
            user.Locomotion.SetPathFind(speed, movaData[1], movaData[2], stopDis);
        }
        user.Locomotion.StartPathFind(targetPos, autoRotate);
    }

    void enter_move_to()
    {
        var tran = _targetTrans.Value;

        start_path_find(tran.position, _speedIndexMove.Value, _arrivedDistance);

        _timerForRestartDetour.Restart(_timeCheckDetourInterval);
        _timerForMoveToInterval.Restart(_timeMoveToInterval);
    }
    public override TaskStatus OnUpdate()
    {
        if (_targetTrans.Value == null)
        {
            return TaskStatus.Failure;
        }
        if (_interrupt)
            return TaskStatus.Failure;

        return update();
    }

    TaskStatus update()
    {
        if (_isAtk.Value) return TaskStatus.Success;

        SelectMoveType();

        return TaskStatus.Running;
    }
    /// <summary>
    /// Returns a point factor units short of the target along the XZ line from the user; with a
    /// non-zero angle it picks an empty spot on a circle around the target, snaps its height to the
    /// nav mesh and, on a mismatch, flips side and re-rolls the offset before picking again.
    /// </summary>
    Vector3 GenTargetPos(float factor, float angle = 0)
    {
        Vector3 directXZNormalized = AIUtils.GetDirectXZNormalized(user.transform, _targetTrans.Value);
        Vector3 pointNearTarget = _targetTrans.Value.transform.position - directXZNormalized *
            factor;
        if (angle == 0)
            return pointNearTarget;
        Vector3 targetPos = AIUtils.GetEmptyPosRaycastCircle(_targetTrans.Value, pointNearTarget, factor, direct * angle * Mathf.Deg2Rad, 2.0943951023931953f).Value;
       
        UnityEngine.AI.NavMesh.SamplePosition(targetPos, out UnityEngine.AI.NavMeshHit hit, float.MaxValue, -1);
        targetPos.y = hit.position.y;
        if (hit.position != targetPos)
        {
            SetRotateDirect();
            SetRotateOffset();
            targetPos = AIUtils.GetEmptyPosRaycastCircle(_targetTrans.Value, pointNearTarget, factor, direct * angle * Mathf.Deg2Rad, 2.0943951023931953f).Value;
        }
       
        return targetPos;
    }

    float t = 0;

    void SelectMoveType()
    {
        
        t += Time.deltaTime;
        if (t >= 0.2f)
        {
            t = 0;       
            Enter_MoveDirect();
        }
    }

    bool following = false;

    void Enter_MoveDirect()
    {
        var tran = _targetTrans.Value;

        var distance = Vector3.Distance(tran.position, user.transform.position);
        // With _moveDistance 3.5 and _arrivedDistance 0.5, following starts past 3.5 and continues
        // until within 0.5, so small target moves near the enemy cause no re-pathing.
        if (distance > _moveDistance)
        {
            following = true;
        }
        
        if (distance > _arrivedDistance && following)
        {
            user.Locomotion.StopRotYTo();
            start_path_find(tran.position, _speedIndexMove.Value, _arrivedDistance);
        }
        else
        {
            following = false;
        }     
    }

    void SetRotateOffset()
    {
        var dis = user.GetEnemyData().DistanceCtrl;
        rotateOffset = UnityEngine.Random.Range(dis.x, dis.y);
    }
    void SetRotateDirect()
    {
        // Toggles between 1 and -1; starting from -1, the first call gives 1.
        direct = direct == 1 ? -1 : 1;
    }

    void RunAnimSetting()
    {
        _timerForChangeStep.Restart(UnityEngine.Random.Range(minTimeChangeStep, maxTimeChangeStep));
    }

    void EnemyEventsHandler(string ev, object[] args)
    {
        // Catch and the listed events are handled alike; any other event is ignored.
        if (ev == "catch")
        {
            _interrupt = true;
            ExitState();
        }
        else if (ev == "hurt" || ev == "enemy_stop" || ev == "lose" || ev == "zeroHurtLevelHurt")
        {
            _interrupt = true;
            ExitState();
        }
    }
}
