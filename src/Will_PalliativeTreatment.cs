/*
 * On add, calls TurnAllWillSymptomSevere with the added symptom's id and attaches a
 * WillSymptomSevere buff tied to the effect. OnRemove does nothing.
 */
using Undying;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.Events;
using Service = Undying.Service;
using Random = UnityEngine.Random;

public class Will_PalliativeTreatment : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var symptomType = effect as Symptom;
        Service.AnlingService.TurnAllWillSymptomSevere(symptomType.id);
        Service.AnlingService.AddEffectBuff("WillSymptomSevere", effect);
    }

    public void OnRemove()
    {
    }
}
