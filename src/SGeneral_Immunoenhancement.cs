/*
 * Requests that the symptom named after this game object be set to Mild, then shows an inform with
 * that symptom's title and icon.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_Immunoenhancement : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        //转为轻度
        AnlingService.ChangeAllSymptomLevel(new string[] { gameObject.name }, SymptomLevelType.Mild);
        // The title is fetched for the Moderate level after the change to Mild has already been
        // requested.
        string[] message = new string[] { AnlingService.GetSymptomTitle(gameObject.name, SymptomLevelType.Moderate) };

        //显示转为轻度的消息
        Sprite sprite = AnlingService.GetSymptomIcon(gameObject.name);
        UIService.ShowInformWithSprite("BuffCauseSymptoms_Current_Severity_Set2Mild", message, sprite);
    }
    public void OnRemove()
    {

    }

}
