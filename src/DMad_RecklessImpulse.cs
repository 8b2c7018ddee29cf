/*
 * When this symptom is added, blocks sneaking and builds a percent attack-power buff from a
 * configured rate. It then announces that same rate to the player.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_RecklessImpulse : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantSneaking", effect);

        var rate = GetComponent<ConfigContainer>()
            .GetConfigValueFloat("增加攻击力百分比");
        AnlingService.AddEffectBuff(
            new IncreaseAttackPowerPercentBuff(rate), 
            effect);

        // The notification reuses the rate read above and labels it with this GameObject's name
        // and the DeedReaper level type.
        AnlingService.ShowIncreaseAttackPowerPercentInform(
            gameObject.name, SymptomLevelType.DeedReaper, rate);
    }

    public void OnRemove()
    {
    }
}
