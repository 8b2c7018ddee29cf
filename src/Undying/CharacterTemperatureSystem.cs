/*
 * Sets the Temperature attribute of both player characters every sixty ticks, based on the weather
 * of each character's level. When a level is colder than the sunny temperature, a backpack item
 * with endurance left holds the character at the sunny value. It loses
 * raincoatEnduranceCostPerHour endurance whenever more than 3600 game seconds have passed since
 * its stamp. An item with no endurance left is unequipped after five seconds. OnLoad publishes
 * Instance and installs CheckHeater into WorldService, so both are only valid once the system has
 * loaded.
 */
using System.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CharacterTemperatureSystem")]
    public class CharacterTemperatureSystem : GameSystemBase
    {

        [SerializeField] private float raincoatEnduranceCostPerHour = 20;
        /// <summary>
        /// Read through GetColdTemperature, which returns 10 when no instance is loaded.
        /// </summary>
        [SerializeField] private float coldTemperature = 10;

        /// <summary>
        /// Set in OnLoad and cleared in OnUnload; null outside that span.
        /// </summary>
        public static CharacterTemperatureSystem Instance;


        /// <summary>
        /// Guard flags: repeated checks during the five-second wait start only one delayed unequip
        /// per character.
        /// </summary>
        private bool anlingUnequiping;
        private bool codyUnequiping;


        protected override void OnLoad()
        {
            Instance = this;
            // WorldService calls this to ask whether a level contains a heater that is on.
            WorldService.CheckHeaterOnImpl = this.CheckHeater;
        }

        protected override void OnUnload()
        {
            Instance = null;
        }

        protected override void OnUpdatePerSixtyTick()
        {
            this.UpdateCharacterTemperature(GameWorldBase.Instance.anling);
            this.UpdateCharacterTemperature(GameWorldBase.Instance.cody);
        }

        private void SetCharacterTemperature(MemberType memberType, float temperature)
        {
            // Member types other than Anling and Cody are ignored.
            switch (memberType)
            {
                case MemberType.Anling:
                    AnlingService.SetAttributeValue("Temperature", temperature);
                    break;
                case MemberType.Cody:
                    CodyService.SetAttributeValue("Temperature", temperature);
                    break;
            }
        }

        /// <summary>
        /// async void, so the caller does not wait. The character is fetched again after the delay,
        /// and a null result skips the unequip.
        /// </summary>
        private async void AnlingDelayUnequip()
        {
            if (!anlingUnequiping)
            {
                anlingUnequiping = true;
                // Delay 5000 ms = 5 second. 
                await Task.Delay(5000);
                var anling = CharacterService.GetAnling();
                anling?.UnEquip(EquipmentSlotType.Backpack);
                anlingUnequiping = false;
            }
        }

        /// <summary>
        /// Same as AnlingDelayUnequip, for Cody's backpack slot and guard flag.
        /// </summary>
        private async void CoydDelayUnequip()
        {
            if (!codyUnequiping)
            {
                codyUnequiping = true;
                // Delay 5000 ms = 5 second. 
                await Task.Delay(5000);
                var cody = CharacterService.GetCody();
                cody?.UnEquip(EquipmentSlotType.Backpack);
                codyUnequiping = false;
            }
        }

        private bool CheckRaincoatAndReduceEndurance(MemberType memberType)
        {
            // Stays Null for any member type other than Anling or Cody, which then counts as
            // having no raincoat.
            ItemReference itemReference = ItemReference.Null;
            switch (memberType)
            {
                case MemberType.Anling:
                    itemReference = AnlingService.GetEquipmentItemReference(EquipmentSlotType.Backpack);
                    break;
                case MemberType.Cody:
                    itemReference = CodyService.GetEquipmentItemReference(EquipmentSlotType.Backpack);
                    break;
            }

            if (itemReference == ItemReference.Null)
            {
                return false;
            }

            // An item with no endurance left gives no protection and schedules its own removal.
            if (itemReference.Endurance <= 0)
            {
                switch (memberType)
                {
                    case MemberType.Anling:
                        AnlingDelayUnequip();
                        break;
                    case MemberType.Cody:
                        CoydDelayUnequip();
                        break;
                }

                return false;
            }

            ItemInfo itemInfo = itemReference.GetItemInfo();
            uint currentTime = TimeService.GetGameTotalSeconds();
            // Unsigned difference in game seconds. With a stamp of 1000 and a current time of
            // 4700, 3700 > 3600, so one charge is applied and the stamp moves to 4700.
            if (currentTime - itemInfo.timeStamp > 3600)
            {
                switch (memberType)
                {
                    case MemberType.Anling:
                        AnlingService.SetAttributeValue("Temperature",
                            WeatherSystem.Instance.SunnyTemperature);
                        break;
                    // The default branch covers Cody and any other member type.
                    default:
                        CodyService.SetAttributeValue("Temperature",
                            WeatherSystem.Instance.SunnyTemperature);
                        break;
                }

                // Clamped to 0..100. At endurance 15 and a cost of 20 the result is 0, which the
                // next check treats as worn out.
                float endurance = Mathf.Clamp(itemInfo.endurance - raincoatEnduranceCostPerHour, 0, 100);
                itemReference.SetEndurance(endurance);
                itemReference.SetTimeStamp(currentTime);
            }

            return true;
        }

        public static float GetColdTemperature()
        {
            if (Instance == null)
            {
                // Same value as the serialized default of coldTemperature.
                return 10;
            }

            return Instance.coldTemperature;
        }

        private bool CheckHeater(string levelId)
        {
            // Returns true at the first heater that is on. An unknown level id, or a level with no
            // heater on, gives false.
            bool result = false;
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out Level level))
            {
                foreach (var kvp in level.Actors)
                {
                    if (kvp.Value is Heater heater && heater.isOn)
                        return true;
                }
            }

            return result;
        }

        private void UpdateCharacterTemperature(PlayerCharacter playerCharacter)
        {
            string levelId = playerCharacter.CurrentLevelId;

            float sunnyTemperature = WeatherSystem.Instance.SunnyTemperature;
            float currentLevelWeatherTemperature = WeatherService.GetLevelTemperature(levelId);
            // Cold means strictly below the sunny temperature. An equal or warmer level applies
            // its own temperature and leaves the backpack item untouched.
            bool isCold = currentLevelWeatherTemperature < sunnyTemperature;

            float targetTemperature = currentLevelWeatherTemperature;
            if (isCold)
            {
                if (CheckRaincoatAndReduceEndurance(playerCharacter.MemberType))
                {
                    targetTemperature = WeatherSystem.Instance.SunnyTemperature;
                }
            }

            // Called on every update, so the temperature set inside the raincoat check is replaced
            // by this target value.
            SetCharacterTemperature(playerCharacter.MemberType, targetTemperature);
        }
    }
}
