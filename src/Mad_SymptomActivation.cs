/*
 * Pauses symptom time with a buff, announces this on add with the symptom's title and icon, and
 * shows a separate notice when removed.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class Mad_SymptomActivation : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("PauseSymptomTime", effect);

        string symptomId = (effect as Symptom).id;
        Undying.SymptomLevelType level;
        // Levels 1, 2 and 3 map to Mild, Moderate and Severe for the title; any other level logs
        // an error and returns with the pause buff already attached but no message shown.
        switch ((effect as Symptom).level)
        {
            case 1:
                level = Undying.SymptomLevelType.Mild;
                break;
            case 2:
                level = Undying.SymptomLevelType.Moderate;
                break;
            case 3:
                level = Undying.SymptomLevelType.Severe;
                break;
            default:
                Debug.LogError("Cant Optain SymptomLevelType!");
                return;
        }

        string[] message = new string[] { AnlingService.GetSymptomTitle(symptomId, level) };
        // Unlike several other receivers, the icon is looked up by the symptom id, not by
        // gameObject.name.
        Sprite sprite = AnlingService.GetSymptomIcon(symptomId);
        UIService.ShowInformWithSprite("HousePowerOn", message, sprite);
    }
    public void OnRemove()
    {
        // Removal shows a fixed inform carrying no symptom data; this is the only OnRemove here
        // that does anything.
        UIService.ShowInform("BuffCauseSymptoms_LastTime_Unfrozen");
    }

}
