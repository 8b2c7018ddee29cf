/*
 * Each fixed update, writes the distance between the characters returned by
 * CharacterService.GetAnling and GetCody into a shared FloatVariable asset, or 1000 when either
 * one is missing. OnLoad publishes the loaded asset as the static Instance. ZoomInEffect only
 * holds a remaining-time value.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CalculateMotherNSonDistanceSystem")]
    public class CalculateDistanceSystem : GameSystem.GameSystemBase
    {
        public static CalculateDistanceSystem Instance;
        
        [SerializeField] private FloatVariable distanceVariable;

        private Transform _momTrans;
        private Transform _sonTrans;

        protected override void OnLoad()
        {
            Instance = this;
        }

        protected override void OnFixedUpdate()
        {
            var momObj = CharacterService.GetAnling();
            var sonObj = CharacterService.GetCody();

            // When either character is absent, the variable still gets a value every tick, so
            // readers never see a distance left over from an earlier frame.
            if (momObj == null || sonObj == null)
            {
                distanceVariable.Value = 1000;
                return;
            }

            distanceVariable.Value = Vector3.Distance(momObj.Position, sonObj.Position);
        }
    }

    public class ZoomInEffect
    {
        public float remainTime;
    }
}
