/*
 * Shows and hides a single cut-scene subtitle line, and exposes itself through UIService delegates
 * so other code can call it without a reference. Awake stores the singleton, wires the delegates
 * and hides the root at once. Show activates the object and root, sets the text, size and color,
 * and can fade in. Hide can fade out over unscaled time before it deactivates the root. While the
 * component is enabled, a pre-scene-change event hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using Undying.Service;

namespace Undying
{
    public class HUD_SubtitleCutScene : HUDBase
    {
        public static HUD_SubtitleCutScene Instance;
        [SerializeField] private Text contentText;

        public GameObject root;
        private void Awake()
        {
            Instance = this;
            RegisterServiceImpl();
            Hide(0);
        }

        private void RegisterServiceImpl()
        {
            // Subtitles shown through the service always pass a fade of 0, so they appear at once
            // at the default size of 56 and in white.
            UIService.ShowSubtitleCutSceneImpl = (content) => { Instance.Show(content, 0); };
            UIService.HideSubtitleCutSceneImpl = () => { Hide(0); };
        }

        private void OnEnable()
        {
            EventService.Register("Change_Scene_Pre", OnPreChangeScene);
        }

        private void OnDisable()
        {
            EventService.UnRegister("Change_Scene_Pre", OnPreChangeScene);
        }

        // fadeTime为0就是无淡入淡出效果
        public void Show(string content, float fadeTime = 0, int size = 56, bool IsBlack = false)
        {
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            contentText.text = content;
            contentText.fontSize = size;
            contentText.color = IsBlack == true ? Color.black : Color.white;
            root.SetActive(true);
            if (fadeTime != 0)
            {
                // The alpha is snapped to 0 before the fade to 1, so the fade starts from
                // transparent even when the text was already visible.
                contentText.CrossFadeAlpha(0, 0, true);
                contentText.CrossFadeAlpha(1, fadeTime, true);
            }
        }

        public async void Hide(float fadeTime = 0)
        {
            if (fadeTime > 0)
            {
                contentText.CrossFadeAlpha(0, fadeTime, true);
                var time = 0f;
                // The wait runs 0.1 s past the fade, so the root turns off only after the fade
                // ends. With a fadeTime of 0.5 it loops until 0.6 s have passed. Unscaled time
                // keeps this working when timeScale is 0.
                while (time < fadeTime + 0.1f)
                {
                    time += Time.unscaledDeltaTime;
                    await Task.Yield();
                }
            }
            root.SetActive(false);
        }

        private void OnPreChangeScene(params object[] args)
        {
            Hide();
        }
    }
}
