/*
 * When this symptom is added, grows the natural hunger and thirst drop once per current decline,
 * then adds a random recovery on medication use. Each decline's increment goes wholly to either
 * hunger or thirst, chosen at random.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DWill_ConservativeTreatment : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = AnlingService.AddEffectBuff("AdditionalAttributeDrop", effect) as AdditionalAttributeDropBuff;
        float increase = GetComponent<ConfigContainer>().GetConfigValueFloat("每衰退增加的饥饿口渴自然掉落");

        var count = AnlingService.GetDeclineNumber();
        
        // A decline count of zero or less skips the loop and leaves the buff's hunger and thirst
        // fields as they were returned.
        for (int i = 0; i < count; i++)
        {
            // This is a fair coin per decline. With 3 declines and an increment of 2, the added
            // total is always 6, split for example as hunger 4 and thirst 2.
            if (Random.value < 0.5f)
            {
                buff.hunger += (int)increase;
            }
            else
            {
                buff.thirsty += (int)increase;
            }
        }

        AnlingService.AddEffectBuff("RandomRecoverWhenUseMedication", effect);
    }

    public void OnRemove()
    {
    }
}
