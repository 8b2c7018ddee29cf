/*
 * Adds a movement-speed buff and shows an inform with a percent read from config.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SGeneral_Agility : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseMovementSpeed", effect);

        // The percent is only used for the inform; it is not written to the buff here, and the
        // level shown is fixed at Moderate.
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("提高的移动速度百分比");
        AnlingService.ShowIncreaseMovementSpeedPercentInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }

}
