/*
 * Copies the version string from the game settings into a text label each time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying{
    public class HUD_LoginUIGameVersion : MonoBehaviour {
        [SerializeField]
        private Text text_Version;

        void OnEnable() {
            GameSetting gs = SingletonData.GameSetting;
            this.text_Version.text = gs._ver;
        }
    }
}
