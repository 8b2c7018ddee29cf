/*
 * When this symptom is added, adds interaction bans that accumulate with symptom level: level 1
 * blocks opening locks, level 2 also blocks gathering, and level 3 also blocks picking.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class General_DisturbanceOfPerception : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        int level = (effect as Symptom).level;
        // Any level other than 1, 2 or 3, such as 0 or 4, adds no buff at all.
        if(level == 1)
        {
            AnlingService.AddEffectBuff("CantOpenLock", effect);
        }
        else if(level == 2)
        {
            AnlingService.AddEffectBuff("CantOpenLock", effect);
            AnlingService.AddEffectBuff("CantGather", effect);
        }
        else if(level == 3)
        {
            AnlingService.AddEffectBuff("CantOpenLock", effect);
            AnlingService.AddEffectBuff("CantGather", effect);
            AnlingService.AddEffectBuff("CantPick", effect);
        }            
    }

    public void OnRemove()
    {
    }
}
