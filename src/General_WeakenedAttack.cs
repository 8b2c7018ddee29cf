/*
 * Adds a damage-reduction buff to the effect, then sets its percent from the level config row for
 * the symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

using Undying.GameCharacter.Buff;

public class General_WeakenedAttack : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceDamageBuff buff = AnlingService.AddEffectBuff("ReduceDamageBuff", effect) as ReduceDamageBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("攻击力减少百分比", level);

        // The percent is written to the returned, already-registered buff and stays a float, with
        // no truncation.
        buff.percent = value;
    }
    public void OnRemove()
    {

    }

}
