/*
 * Decides each frame whether the partner wants to make a harmless attack while the anling fights.
 * During a fight with a target it counts down a cooldown, then rolls against desireRate. On
 * success it restarts the cooldown and sets the partner's primary target as the Attack goal that
 * NoEffectAttackAction reads.
 */
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class NoEffectAttackSensor : AIBasicSensor
{
    #region Fields
    [SerializeField]
    private AnlingFightSensor anlingFightSensor;
    [SerializeField]
    private float randomCooldownTime = 5;
    [SerializeField]
    private float desireRate = 1;

    private float randomCooldownTimer;
    private bool isFighting;
    private GameObject fightTarget;
    #endregion

    #region Properties
    public bool WantNoEffectAttack { get; private set; }
    public override bool Value => WantNoEffectAttack;
    #endregion

    #region Methods
    private void Update()
    {
        isFighting = anlingFightSensor.AnlingIsFighting;
        fightTarget = anlingFightSensor.FightTarget;
        if (isFighting && fightTarget != null)
        {
            // While the cooldown runs, WantNoEffectAttack keeps the result of the last roll.
            if (randomCooldownTimer > 0)
            {
                randomCooldownTimer -= Time.deltaTime;
                return;
            }
            WantNoEffectAttack = GenerateNoEffectAttackDesire();
            if (WantNoEffectAttack == true)
            {
                var cody = CharacterService.GetPartnerPlayer() as ICody;
                if (cody.PrimaryTarget != null)
                {
                    Agent.SetGoalTarget("Attack", cody.PrimaryTarget);
                }
            }
        }
        else
        {
            // Outside a fight the cooldown is cleared, so the next fight rolls on its first frame.
            randomCooldownTimer = 0;
        }
    }

    private bool GenerateNoEffectAttackDesire()
    {
        // For example, a desireRate of 0.25 succeeds on about a quarter of rolls. A failed roll
        // leaves the timer at zero, so it rolls again the next frame.
        if (Random.Range(0f, 1f) < desireRate)
        {
            randomCooldownTimer = randomCooldownTime;
            return true;
        }
        return false;
    }
    #endregion
}
