/*
 * Plays a purely cosmetic attack by the partner on the current Attack target. IsUsable gates on
 * the partner's permission, the NoEffectAttackSensor's desire, the virus state and a living
 * character target. PrePerform then starts the configured animation, Perform waits for it to stop,
 * and PostPerform announces the attack and clears the target. The sensor supplies both the desire
 * and the Attack target that this action reads.
 */
using System.Collections.Generic;
using SGoap;
using Undying;
using Undying.Actor;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class NoEffectAttackAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IPerformingAction
{
    #region Nested Types
    public enum NoEffectAttackType
    {
        Kick,
        MakeFace,
        Stoning
    }

    /// <summary>
    /// Pairs an attack type with the animation that plays it; PrePerform matches entries by type.
    /// </summary>
    [System.Serializable]
    public class NoEffeckAttackConfigItem
    {
        public NoEffectAttackType attackType;
        public AnimationPlayer animationPlayer;
    }
    #endregion

    #region Fields
    [SerializeField]
    private NoEffectAttackSensor noEffectAttackSensor;
    [SerializeField]
    private LowAttributeSensor lowMoodSensor;
    [SerializeField]
    private StringConstant attackEnemyEvent;

    private ObstacleAvoidanceAgent avoidanceAgent;
    private NoEffeckAttackConfigItem currentAttack;
    private NoEffectAttackType _currentAttackType;
    #endregion

    #region Properties
    /// <summary>
    /// Keeps the agent in place and turns it toward the enemy: the position is the agent's own, and
    /// forward is the unnormalised vector to the enemy.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            GameObject enemy = Agent.GetGoalTarget("Attack") as GameObject;
            if (enemy == null)
                return (transform.position, transform.forward, .5f);
            var dir = enemy.transform.position - transform.position;
            return (transform.position, dir, .5f);
        }
    }

    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;
    #endregion

    #region Configs
    public List<NoEffeckAttackConfigItem> configs = new List<NoEffeckAttackConfigItem>();
    #endregion

    #region Methods
    public void Bind(ObstacleAvoidanceAgent context)
    {
        avoidanceAgent = context;
    }

    public override bool IsUsable()
    {
        // A partner that isn't an IPartnerCody skips this permission check; one that is must allow
        // attacking.
        var partnerCody = CharacterService.GetCody() as IPartnerCody;
        if (partnerCody != null && !partnerCody.AllowAttack)
            return false;

        if (!noEffectAttackSensor.WantNoEffectAttack)
        {
            return false;
        }

        // NotUnlocked refuses. LowMood refuses only while the low-mood sensor reports a low
        // attribute. Every other state passes on to the target checks.
        var anlingVirusState = MotherStateService.GetAnlingVirusState();
        switch (anlingVirusState)
        {
            case AnlingVirusState.NotUnlocked:
                return false;
            case AnlingVirusState.LowMood:
                if (lowMoodSensor.IsLowAttribute)
                    return false;
                break;
        }

        GameObject goalTarget = Agent.GetGoalTarget("Attack") as GameObject;
        if (goalTarget == null)
        {
            return false;
        }

        // The target must carry an ICharacter that is not dead; a target without one is refused.
        if (goalTarget.TryGetComponent(out ICharacter character))
        {
            if (character.Dead)
                return false;
        }
        else
            return false;
        return base.IsUsable();
    }

    public override float CooldownTime => 10;

    public override bool PrePerform()
    {
        var cody = CharacterService.GetPartnerPlayer();
        // The type is fixed to Kick. The loop keeps the last config whose type matches, so with
        // several Kick entries the later one plays.
        _currentAttackType = NoEffectAttackType.Kick;
        foreach (var config in configs)
        {
            if (_currentAttackType == config.attackType)
                currentAttack = config;
        }
        currentAttack.animationPlayer.Play(new System.Threading.CancellationToken(), cody);
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Succeeds on the first check after the animation has stopped playing.
        if (!currentAttack.animationPlayer.Playing)
            return EActionStatus.Success;
        return EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        // The target is read before it is cleared so that the event still carries it.
        object target = Agent.GetGoalTarget("Attack");
        EventBusSystem.Instance.Trigger(attackEnemyEvent.Value, "Cody", target);

        Agent.SetGoalTarget("Attack", null); // reset
        currentAttack = null;
        return base.PostPerform();
    }
    #endregion
}
