/*
 * On add, attaches a ReduceMedicineEffect buff and sets its value from the level config entry for
 * the symptom's level, truncated to int so 12.7 gives 12. OnRemove does nothing.
 */
using Undying;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.Events;
using Service = Undying.Service;
using Random = UnityEngine.Random;

public class Will_UnstableEfficacy : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = Service.AnlingService.AddEffectBuff("ReduceMedicineEffect",
            effect) as Undying.GameCharacter.Buff.ReduceMedicineEffectBuff;
        var level = (effect as Symptom).level;
        var value = GetComponent<LevelConfigContainer>().GetConfigFloat("减少的恢复量", level);
        buff.value = (int)value;
    }
    public void OnRemove()
    {
    }
}
