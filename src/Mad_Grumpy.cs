/*
 * Adds a buff that reduces affection event options and sets its amount from the level config for
 * the symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class Mad_Grumpy : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceAffectionEventOptionBuff buff = AnlingService.AddEffectBuff("ReduceAffectionEventOption", effect) as ReduceAffectionEventOptionBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("减少亲密度恢复量", level);


        // The amount is truncated from the float config value, so 2.9 gives 2.
        buff.value = (int)value;
    }
    public void OnRemove()
    {

    }

}
