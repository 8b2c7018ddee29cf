/*
 * Debug tool system. On load it decides once whether the authoring keys are allowed. After that,
 * each update lets F1 hide the 2D UI, F2 toggle the 3D UI camera, F3 swap between Cinemachine and
 * a free camera, and F4 flip a static pause flag. The decision is stored in the static
 * AuthoringEnable, so it only changes on the next load, and unloading sets the time scale back to
 * 1.
 */
using UnityEngine;
using Cinemachine;
using System.IO;
using System.Linq;
using Undying.GameSystem;
using Steamworks;

namespace Undying.Authoring
{
    [CreateAssetMenu(menuName = "Undying/Systems/AuthoringSystem")]
    public class AuthoringSystem : GameSystemBase
    {
        /// <summary>
        /// Static, so every instance shares it; it is set by OnLoad.
        /// </summary>
        public static bool AuthoringEnable;
        [SerializeField] private InsiderConfigAsset insiderConfig;
        [SerializeField] private bool forceEnableAuthoring;

        private bool freeCameraMode;

        public static bool AuthoringPause;

        protected override void OnLoad()
        {
            freeCameraMode = false;
            AuthoringEnable = CheckAuthoringEnable();
        }

        protected override void OnUnload()
        {
            Time.timeScale = 1f;
            if (freeCameraMode) SetFreeCameraActive(false);// 离开时返回正常相机
        }

        protected override void OnUpdate()
        {
            // The keys are checked independently, so pressing several in one frame applies each of
            // their toggles.
            if (!AuthoringEnable) return;

            if (Input.GetKeyDown(KeyCode.F1))
            {
                ToggleUI();
            }

            if (Input.GetKeyDown(KeyCode.F2))
            {
                Toggle3DUI();
            }

            if (Input.GetKeyDown(KeyCode.F3))
            {
                ToggleFreeCamera();
            }

            if (Input.GetKeyDown(KeyCode.F4))
            {
                TogglePauseGame();
            }
        }

        private void ToggleUI()
        {
            if(GameUI.Instance.TryGetComponent<CanvasGroup>(out var canvasGroup))
            {
                // Any alpha below 0.99, such as 0.5 partway through a fade, becomes fully shown,
                // and 0.99 or more becomes hidden. The root canvas below is flipped on its own,
                // not matched to this alpha.
                if(canvasGroup.alpha < 0.99f)
                {
                    canvasGroup.alpha = 1;
                }
                else
                {
                    canvasGroup.alpha = 0;
                }
            }
            SingletonUIs.Instance.RootCanvas.enabled = !SingletonUIs.Instance.RootCanvas.enabled;
            SingletonUIs.Instance.ChangeHudSorting(false);

        }

        private void Toggle3DUI()
        {
            // Needs a child named 3DUICamera under the main camera, carrying a Camera component.
            var uiCamera = Camera.main.transform.Find("3DUICamera").GetComponent<Camera>();
            int UI3DLayer = LayerMask.GetMask("UI3D");

            // Only a mask exactly equal to the UI3D layer counts as on. Any other mask, including
            // one with extra layers, is replaced by UI3D alone.
            if (uiCamera.cullingMask == UI3DLayer)
            {
                uiCamera.cullingMask = 0;
            }
            else
            {
                uiCamera.cullingMask = UI3DLayer;
            }
        }

        private void ToggleFreeCamera()
        {
            // Passing the brain's current state inverts it: if Cinemachine is driving the camera
            // the free camera is switched on, and the reverse.
            bool isCinemachineActive = Camera.main.GetComponent<CinemachineBrain>().enabled;
            SetFreeCameraActive(isCinemachineActive);
        }

        private void TogglePauseGame()
        {
            // Only flips the static flag; nothing in this class reads it.
            AuthoringPause = !AuthoringPause;
        }

        private void SetFreeCameraActive(bool active)
        {
            var camera = Camera.main;
            if (camera == null)
                return;

            // 切换Cinemachine Brain
            var brain = camera.GetComponent<CinemachineBrain>();
            brain.enabled = !active;

            // 切换自由相机
            if (camera.TryGetComponent<FreeCamera>(out var fc))
            {
                fc.enabled = active;
            }
            else
            {
                // The FreeCamera component is added on first use and reused on later toggles.
                fc = camera.gameObject.AddComponent<FreeCamera>();
                fc.enabled = active;
            }
        }

        bool CheckAuthoringEnable()
        {
            // The editor, debug builds and the serialized force flag each allow authoring with no
            // further check.
            if (Application.isEditor) return true;
            if (Debug.isDebugBuild) return true;
            if (forceEnableAuthoring) return true;

            string authoringPath = Application.dataPath + "/Authoring.txt";
            // Outside those cases, two things are required: an Authoring.txt file inside
            // Application.dataPath and a matching Steam ID in the insider config. The ID is
            // compared by its string form.
            if (File.Exists(authoringPath))
            {
                CSteamID steamId = SteamUser.GetSteamID();
                if (!insiderConfig.configItems.Any(x=>x.steamId == steamId.ToString()))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
