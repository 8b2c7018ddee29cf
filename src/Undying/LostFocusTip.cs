/*
 * Shows a persistent overlay while the built game's window lacks focus. After the first scene
 * loads, Reload instantiates "LostFocusTip.prefab" through SAssetsManager and marks it
 * DontDestroyOnLoad; the Instance getter does the same lazily if nothing exists yet. Each frame
 * Update decides whether the tip should be visible and toggles root only when that differs from
 * root's current state.
 */
using UnityEngine;

namespace Undying
{
    public class LostFocusTip : MonoBehaviour
    {
        [SerializeField]
        private GameObject root;

        private static bool _spawned;
        
        private static LostFocusTip _instance;

        private bool sendNavigationEventsCache;
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Reload()
        {
            // Both Reload and the Instance getter instantiate only when _instance is null, so
            // whichever runs first creates the one copy.
            if (_instance == null)
            {
                var go = SF.PureSingleton<SF.SAssetsManager>.Instance.Instantiate("LostFocusTip.prefab");
                Object.DontDestroyOnLoad(go);
                _instance = go.GetComponent<LostFocusTip>();
            }
        }
        
        public static LostFocusTip Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = SF.PureSingleton<SF.SAssetsManager>.Instance.Instantiate("LostFocusTip.prefab");
                    Object.DontDestroyOnLoad(go);
                    _instance = go.GetComponent<LostFocusTip>();
                }
                return _instance;
            }
        }

        public void Show()
        {
            root.SetActive(true);
        }
        
        public void Hide()
        {
            root.SetActive(false);
        }

        public bool CheckShow()
        {
            return root.activeSelf;
        }
        
        public void Update()
        {
            bool shouldShow = false;
            
            // In the editor shouldShow stays false, so the tip is always hidden there.
            if (!Application.isEditor)
            {
                shouldShow = !Application.isFocused;
                
                // 如果当前是菜单界面不进行监听
                if (Service.GameStateService.CurrentGameState == Service.GameState.MainMenu)
                {
                    // The main menu overrides lost focus and keeps the tip hidden.
                    shouldShow = false;
                }
            }
            
            // SetActive is called only when the wanted state differs from the current one, not on
            // every frame.
            if (!shouldShow && root.activeSelf)
            {
                Hide();
            }
            else if (shouldShow && !root.activeSelf)
            {
                Show();
            }
        }
    }
}
