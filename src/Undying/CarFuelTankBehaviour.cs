/*
 * Exposes the player car's fuel tank as an interaction target that accepts gasoline items, and
 * passes each received item to the PlayerCarBehaviour set in the inspector through AddGasoline. It
 * reports that it can receive only while the car's current gasoline count is strictly below its
 * maximum, and TryCast never yields a target.
 */
using Undying.Item;
using UnityEngine;


namespace Undying
{
    public class CarFuelTankBehaviour : MonoBehaviour, Interaction.IInteractTarget, IGasolineReceiver
    {
        [SerializeField] private PlayerCarBehaviour car;
        
        public bool Available => true;

        public float InteractDistance => 10;
        public int Priority => 0;
        [SerializeField]
        private string titleTerm = "油箱";

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        private PlayerCar CarActor => car.Actor;

        public bool CanReceive => car.GetCurrentGasolineCount() < car.GetMaxGasolineCount();
        public void Receive(ItemInfo item)
        {
            car.AddGasoline(item);
        }

        public GameObject GameObject => gameObject;
    }
}
