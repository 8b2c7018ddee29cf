/*
 * Holds one endless difficulty row's setting, button, switch, label and custom-preset level for
 * the endless difficulty page.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniUI;
using Undying.World;

namespace Undying
{
    public class EndlessDifficulityOption : MonoBehaviour
    {
        public SettingType SettingType;
        public HorverButton HorverButton;
        public OptionSwitch OptionSwitch;
        public Text OptionName;
        public int CustomLevel;
    }
}
