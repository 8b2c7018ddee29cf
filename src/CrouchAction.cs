/*
 * Runs a goal-planning crouch for the character reached through CodyService. It can be chosen only
 * outside dreams and only when hands are not forced together. Unless HasLeave is set, it also
 * needs IsScared. PrePerform records whether the scare came from Anling and sets crouched, which
 * Update clears once the enemy sensor stops reporting danger. Each Perform tick clears goal
 * targets, then either ends with Success when CheckShouldStop says so or stays Running and replays
 * the hurt timeline after an attack event. PostPerform and OnFailed both halt that timeline if it
 * is still playing.
 */
using UnityAtoms.BaseAtoms;
using SGoap;
using UnityEngine;
using UnityEngine.Playables;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Object = UnityEngine.Object;

public class CrouchAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
{
    [SerializeField] private EnemySensor enemySensor;
    [SerializeField] private BoolVariable forceHoldHands;
    [SerializeField] private VoidEvent codyBeAttackEvent;
    
    [SerializeField]private PlayableDirector hurtAnimationPlayer;
    
    private ObstacleAvoidanceAgent avoidanceAgent;
    [SerializeField] private AIShootAction shootAction;
    private bool crouched;
    private bool hurt;
    /// <summary>
    /// Set in PrePerform. When true, CheckShouldStop skips the pressure test, so the crouch ends
    /// only on death, forced hand-holding or the shoot action becoming usable.
    /// </summary>
    private bool scareByAnling;

    private void Start()
    {
        // Registered in Start and removed in OnDestroy, so the event stops calling OnBeAttack once
        // this component is gone.
        codyBeAttackEvent.Register(OnBeAttack);
    }
    
    private void OnDestroy()
    {
        codyBeAttackEvent.Unregister(OnBeAttack);
    }

    private void Update()
    {
        if (!enemySensor.InDanger && crouched)
        {
            crouched = false;
        }
    }

    public void Bind(ObstacleAvoidanceAgent context)
    {
        avoidanceAgent = context;
    }

    public override bool IsUsable()
    {
        if (LevelService.CheckInDream())
        {
            return false;
        }
        if (forceHoldHands.Value)
        {
            return false;
        }
        // Example: with HasLeave true the result is base.IsUsable() alone; with HasLeave false and
        // IsScared false it is false and the base is not consulted.
        return CodyService.HasLeave ? base.IsUsable() : CodyService.IsScared && base.IsUsable();
    }

    public override bool PrePerform()
    {
        scareByAnling = CodyService.CheckScareByAnling();
        crouched = true;
        return true;
    }

    public override EActionStatus Perform()
    {
        // The stopwatch is started on the first Perform tick only and is not stopped anywhere in
        // this class.
        if (!Stopwatch.IsRunning)
        {
            Stopwatch.Start();
        }
        Agent.ClearAllGoalTarget();
        if (CheckShouldStop(out bool standUpImmediately))
        {
            return EActionStatus.Success;
        }
        // hurt is cleared only when playback starts. An attack that arrives while the timeline is
        // already playing therefore waits, and the timeline plays once more after the current run
        // finishes.
        if(hurt && hurtAnimationPlayer.state != PlayState.Playing)
        {
            hurtAnimationPlayer.Play();
            hurt = false;
        }
        return EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        if (hurtAnimationPlayer.state == PlayState.Playing)
        {
            hurtAnimationPlayer.Stop();
        }
        return true;
    }

    public override void OnFailed()
    {
        if (hurtAnimationPlayer.state == PlayState.Playing)
        {
            hurtAnimationPlayer.Stop();
        }
    }

    /// <summary>
    /// Returns true to end the crouch. The checks run in this order: death, then forced
    /// hand-holding, then whether pressure is still overloaded (only for scares not caused by
    /// Anling), and last whether the shoot action could run instead.
    /// </summary>
    private bool CheckShouldStop(out bool standUpImmediately)
    {
        standUpImmediately = false;
        if (CharacterService.GetCody().Dead)
        {
            standUpImmediately = true;
            return true;
        }
        if (forceHoldHands.Value)
        {
            return true;
        }
        if (!scareByAnling)
        {
            if (forceHoldHands.Value)
            {
                standUpImmediately = true;
                return true;
            }

            if (!CodyService.PressureOverload)
            {
                return true;
            }
        }
        if (shootAction.IsUsable())
        {
            return true;
        }
        
        return false;
    }

    private void OnBeAttack()
    {
        hurt = true;
    }

    private bool CheckAnyPlayerInDanger()
    {
        var anling = CharacterService.GetAnling();
        var cody = CharacterService.GetCody();
        return anling.InDanger || cody.InDanger;
    }
}
