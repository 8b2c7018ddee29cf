/*
 * Each time this component is enabled, it turns on best-fit resizing for the assigned Text, but
 * only when the current game language is jp.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class TextBestFitHelper : MonoBehaviour
    {
        [SerializeField]
        private Text textHolder;

        private void OnEnable()
        {
            textHolder.resizeTextForBestFit = LanguageService.GetCurrentGameLanguage() == GameLanguage.jp ;
        }
    }
}
