/*
 * Sets the symptom carried by the effect to Severe through the service, then announces the change
 * with the symptom's title and icon.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class Mad_Hypoimmunity : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        string symptomId = (effect as Symptom).id;

        //转为重度
        AnlingService.ChangeAllSymptomLevel(new string[] { symptomId }, SymptomLevelType.Severe);

        //显示转为重度的消息
        Undying.SymptomLevelType level;
        // The title level comes from the effect's level as read here, not from the Severe level
        // just requested: 1 maps to Mild, 2 to Moderate and 3 to Severe.
        switch((effect as Symptom).level)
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
                // Any other level logs an error and returns before a message is shown, after the
                // level change above has already been requested.
                Debug.LogError("Cant Optain SymptomLevelType!");
                return;
        }

        string[] message = new string[] { AnlingService.GetSymptomTitle(symptomId, level) };

        // The icon is looked up by this game object's name, while the title is looked up by the
        // symptom id.
        Sprite sprite = AnlingService.GetSymptomIcon(gameObject.name);
        UIService.ShowInformWithSprite("HousePowerOn", message, sprite);
    }
    public void OnRemove()
    {

    }
}
