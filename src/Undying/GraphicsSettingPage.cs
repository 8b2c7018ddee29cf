/*
 * Graphics options page for fullscreen, resolution, quality level, FSR mode and a HUD toggle. Each
 * option has a current and an old index: switches change only the current one. ApplyChange pushes
 * every differing option to the screen, QualitySettings, the URP asset or the HUD canvas, saves
 * the preferences it covers to PlayerPrefs, and copies current to old. HasAnyChange compares the
 * two. The static SaveQualitySettings snapshots each level's URP MSAA setting and applies the
 * saved quality and FSR, and RestoreQualitySettings writes the snapshot back.
 */
using System.Collections.Generic;
using MiniUI;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Undying
{
    public class GraphicsSettingPage : UIPage
    {
        /// <summary>
        /// Per-quality-level values captured before any change, so switching levels can restore the
        /// asset's own MSAA setting.
        /// </summary>
        private struct QualitySettingSaved
        {
            public int MSAASamples;
        }

        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private StringVariable inSceneBootScreen;
        [SerializeField]
        private OptionSwitch _optionFullScreen;
        [SerializeField]
        private OptionSwitch _optionResolution;
        [SerializeField]
        private OptionSwitch _optionQuality;
        [SerializeField]
        private OptionSwitch _optionFSR;
        [SerializeField]
        private OptionSwitch _optionHUD;
        [SerializeField]
        private HorverButton _buttonOptionHUD;
        [SerializeField]
        private GameObject _btnQuality;

        private List<Resolution> _resolutions = new List<Resolution>();
        private int _curResolutionIndex;
        private int _oldResolutionIndex;

        private string[] _fullscreenStrings;
        private int _fullScreenModeIndex;
        private int _oldFullScreenModeIndex;

        private string[] _qualityStrings;
        private int _curQualityLevel;
        private int _oldQualityLevel;

        private string[] _FSRStrings;
        private int _curFSRLevel;
        private int _oldFSRLevel;

        private string[] _HUDRStrings;
        private int _curHUDLevel;
        private int _oldHUDLevel;

        /// <summary>
        /// Static so the snapshot survives page instances. Entry i belongs to quality level i, up
        /// to the first level without a URP asset.
        /// </summary>
        private static List<QualitySettingSaved> s_savedQualitySettings = new List<QualitySettingSaved>();

        public static void SaveQualitySettings()
        {
            s_savedQualitySettings.Clear();
            {
                int n = QualitySettings.names.Length;
                for (int i = 0; i < n; i++)
                {
                    var urp = (UniversalRenderPipelineAsset)QualitySettings.GetRenderPipelineAssetAt(i);
                    // Stops at the first level with no URP asset, so later levels are never
                    // recorded and the list can be shorter than the level names.
                    if (urp == null) { break; }

                    var saved = new QualitySettingSaved();
                    saved.MSAASamples = urp.msaaSampleCount;
                    s_savedQualitySettings.Add(saved);
                }
            }

            // Passing true applies expensive changes immediately as well.
            int curQualityIdx = PlayerPrefs.GetInt("quality_level", QualitySettings.names.Length - 1); // use high
            QualitySettings.SetQualityLevel(curQualityIdx, true);
            Debug.Log($"[quality] SetQualityLevel {curQualityIdx} from save data.");

            int curFSRIdx = PlayerPrefs.GetInt("FSR_level", 0); // use off
            var urpFSR = (UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline;
            // The stored index runs 0–4 with 0 meaning off, and the enum value is index minus one:
            // 0 becomes -1, 1 becomes 0, and so on.
            urpFSR.amdFSR = (AMDFSR)(curFSRIdx - 1);
        }

        /// <summary>
        /// Writes back MSAA and resets renderScale to 1, but only for the levels recorded in the
        /// snapshot.
        /// </summary>
        public static void RestoreQualitySettings()
        {
            int n = s_savedQualitySettings.Count;
            for (int i = 0; i < n; i++)
            {
                var urp = (UniversalRenderPipelineAsset)QualitySettings.GetRenderPipelineAssetAt(i);
                if (urp == null) { break; }

                var saved = s_savedQualitySettings[i];
                urp.msaaSampleCount = saved.MSAASamples;
                urp.renderScale = 1f;
            }
        }

        private void Awake()
        {
            // Keeps only the first entry for each width/height pair, dropping duplicates that
            // differ only by refresh rate. The list keeps Screen.resolutions order, and its last
            // entry is used as the default.
            var alll = Screen.resolutions;
            _resolutions.Clear();
            for (int i = 0; i < alll.Length; i++)
            {
                var width = alll[i].width;
                var height = alll[i].height;
                bool isExist = false;
                for (int j = 0; j < _resolutions.Count; j++)
                {
                    if (_resolutions[j].width == width)
                    {
                        if (_resolutions[j].height == height)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }

                if (!isExist)
                {
                    _resolutions.Add(alll[i]);
                }
            }

            // Fixed sizes: 2 fullscreen labels, 5 FSR labels, 2 HUD labels and one per quality
            // level. SetTranslatoins refills them on every open so the current language is used.
            _fullscreenStrings = new string[2];
            _qualityStrings = new string[QualitySettings.names.Length];
            _FSRStrings = new string[5];
            _HUDRStrings = new string[2];
        }

        private void SetTranslatoins()
        {
            _fullscreenStrings[0] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/Off");
            _fullscreenStrings[1] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/On");

            for (int i = 0; i < _qualityStrings.Length; i++)
            {
                // The translation key is built from the quality level's name in QualitySettings.
                _qualityStrings[i] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/" + QualitySettings.names[i]);
            }

            _FSRStrings[0] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/Off");
            _FSRStrings[1] = Language.GetTheTranslation("UI/Setting/FSRUltraQuality");
            _FSRStrings[2] = Language.GetTheTranslation("UI/Setting/FSRQuality");
            _FSRStrings[3] = Language.GetTheTranslation("UI/Setting/FSRBalanced");
            _FSRStrings[4] = Language.GetTheTranslation("UI/Setting/FSRPerformance");

            _HUDRStrings[0] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/Off");
            _HUDRStrings[1] = Language.GetTheTranslation("UI/Setting/GraphicsSetting/On");
        }

        public override void OnInit()
        {
            var btns = gameObject.GetComponentsInChildren<HorverButton>();
            _buttonGroup.Clear();
            for (int i = 0, n = btns.Length; i < n; i++)
            {
                var btn = btns[i];
                _buttonGroup.AddButton(btn);
            }
        }

        private void DoInit()
        {
            // The clamp keeps a saved index valid if the saved index is out of range for the
            // current resolution list.
            _curResolutionIndex = PlayerPrefs.GetInt("resolution_index", _resolutions.Count - 1); // use high
            _curResolutionIndex = Mathf.Clamp(_curResolutionIndex, 0, _resolutions.Count - 1);
            _oldResolutionIndex = _curResolutionIndex;
            _fullScreenModeIndex = PlayerPrefs.GetInt("fullscreen", 1);
            _oldFullScreenModeIndex = _fullScreenModeIndex;
            if(SingletonUIs.Instance != null)
            {
                // Index 0 when the root canvas is enabled; ApplyChange enables the canvas only at
                // 0. Without SingletonUIs the HUD indices keep their previous values.
                _curHUDLevel = SingletonUIs.Instance.RootCanvas.enabled ? 0 : 1;
                _oldHUDLevel = _curHUDLevel;
            }
            _curQualityLevel = PlayerPrefs.GetInt("quality_level", QualitySettings.names.Length - 1); // use high
            _curQualityLevel = Mathf.Clamp(_curQualityLevel, 0, QualitySettings.names.Length - 1);
            _oldQualityLevel = _curQualityLevel;
            _curFSRLevel = PlayerPrefs.GetInt("FSR_level", 0); // use off
            _oldFSRLevel = _curFSRLevel;

            _optionFullScreen.Init(_fullScreenModeIndex, _fullscreenStrings.Length, OnOptionFullScreenSwitched);
            _optionResolution.Init(_curResolutionIndex, _resolutions.Count, OnOptionResolutionSwitched);
            _optionQuality.Init(_curQualityLevel, QualitySettings.names.Length, OnOptionQualitySwitched);
            _optionFSR.Init(_curFSRLevel, _FSRStrings.Length, OnOptionFSRSwitched);
            _optionHUD.Init(_curHUDLevel, 2, OnOptionHUDSwitched);
        }

        /// <summary>
        /// This callback and the four below only record the selection and update the label; nothing
        /// takes effect until ApplyChange.
        /// </summary>
        void OnOptionFullScreenSwitched(int idx, Text textOptionValue, bool isInit)
        {
            _fullScreenModeIndex = idx;
            textOptionValue.text = _fullscreenStrings[_fullScreenModeIndex];
        }

        void OnOptionResolutionSwitched(int idx, Text textOptionValue, bool isInit)
        {
            _curResolutionIndex = idx;
            var resolution = _resolutions[_curResolutionIndex];
            textOptionValue.text = $"{resolution.width}*{resolution.height}";
        }

        void OnOptionQualitySwitched(int idx, Text textOptionValue, bool isInit)
        {
            
            _curQualityLevel = idx;
            textOptionValue.text = _qualityStrings[_curQualityLevel];
        }

        void OnOptionFSRSwitched(int idx, Text textOptionValue, bool isInit) 
        {
            _curFSRLevel = idx;
            textOptionValue.text = _FSRStrings[_curFSRLevel];
        }

        void OnOptionHUDSwitched(int idx, Text textOptionValue, bool isInit)
        {
            _curHUDLevel = idx;
            textOptionValue.text = _HUDRStrings[_curHUDLevel];
           
        }

        /// <summary>
        /// ApplyChange applies only the defaults that differ from the old indices. DoInit then
        /// re-reads PlayerPrefs and resyncs every switch to the stored state.
        /// </summary>
        void UseDefaultSetting()
        {
            _curResolutionIndex = _resolutions.Count - 1; // use high
            _fullScreenModeIndex = 1; // use fullscreen
            _curQualityLevel = QualitySettings.names.Length - 1; // use high
            _curFSRLevel = 0;// use off

            _curHUDLevel = 0;

            ApplyChange();
            DoInit(); // reinit
       }



        bool HasAnyChange()
        {
            return _oldResolutionIndex != _curResolutionIndex ||
                _oldFullScreenModeIndex != _fullScreenModeIndex ||
                _oldQualityLevel != _curQualityLevel || 

                _oldFSRLevel != _curFSRLevel ||
                _oldHUDLevel != _curHUDLevel;
        }

        void ApplyChange()
        {
            // A resolution change already passes the fullscreen flag to SetResolution. The
            // fullscreen branch then only saves the preference and skips setting Screen.fullScreen
            // separately.
            bool anyChangeApplied = false; // use Screen.fullScreen to decide fullscreen, can't set both resolution and fullScreen
            if (_oldResolutionIndex != _curResolutionIndex)
            {
                _oldResolutionIndex = _curResolutionIndex;
                PlayerPrefs.SetInt("resolution_index", _curResolutionIndex);
                anyChangeApplied = true;
                var resolution = _resolutions[_curResolutionIndex];
                Screen.SetResolution(resolution.width, resolution.height, _fullScreenModeIndex == 1);
                Debug.Log(string.Format("Set resolutoin {0} x {1} FullScreen:{2}", resolution.width, resolution.height, _fullScreenModeIndex));
            }

            if (_oldFullScreenModeIndex != _fullScreenModeIndex)
            {
                _oldFullScreenModeIndex = _fullScreenModeIndex;
                PlayerPrefs.SetInt("fullscreen", _fullScreenModeIndex);
                if(!anyChangeApplied)
                {
                   Screen.fullScreen = _fullScreenModeIndex == 1;
                   Debug.Log(string.Format("Set FullScreen:{0}", _fullScreenModeIndex));
                }
            }

            // The HUD choice changes HUD sorting and canvas visibility, but this method never
            // writes it to PlayerPrefs.
            if (_oldHUDLevel != _curHUDLevel)
            {
                _oldHUDLevel = _curHUDLevel;
                SingletonUIs.Instance.ChangeHudSorting(_curHUDLevel != 0);
                SingletonUIs.Instance.RootCanvas.enabled = _curHUDLevel == 0;
            }

            // Quality and FSR are applied together because a level change can switch the active
            // URP asset. The FSR mode, renderScale and restored MSAA are then written to the asset
            // that is current after SetQualityLevel.
            if (_oldQualityLevel != _curQualityLevel || _oldFSRLevel != _curFSRLevel)
            {
                _oldQualityLevel = _curQualityLevel;
                PlayerPrefs.SetInt("quality_level", _curQualityLevel);
                QualitySettings.SetQualityLevel(_curQualityLevel, true);
                Debug.Log(string.Format("Set quality level:{0}", _curQualityLevel));

                var urp = (UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline;
                urp.renderScale = 1f;
                if (_curQualityLevel < s_savedQualitySettings.Count)
                {
                    // Only levels with a recorded entry are restored; the list is shorter
                    // when a level has no URP asset.
                    var saved = s_savedQualitySettings[_curQualityLevel];
                    urp.msaaSampleCount = saved.MSAASamples;
                }

                _oldFSRLevel = _curFSRLevel;
                PlayerPrefs.SetInt("FSR_level", _curFSRLevel);
                urp.amdFSR = (AMDFSR)(_curFSRLevel - 1);
                Debug.Log(string.Format("Set FSR level:{0}", _curFSRLevel));
            }

            // The toast appears on every call, including the one made by UseDefaultSetting.
            var toast = Language.GetTheTranslation("UI/Setting/GraphicsSetting/ConfirmNotification");
            UIManager.Instance.ShowToast(toast);
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
                return;
            }

            if(dirx != 0)
            {
               // These cases assume the button order is fullscreen, resolution, quality, FSR, HUD.
               // Case 4 is reached only when the HUD button is in the group.
               switch(_buttonGroup.CurrentBtnIndex)
                {
                    case 0: _optionFullScreen.OnNavigateX(dirx); break;
                    case 1: _optionResolution.OnNavigateX(dirx); break;
                    case 2: _optionQuality.OnNavigateX(dirx); break;
                    case 3: _optionFSR.OnNavigateX(dirx); break;
                    case 4: _optionHUD.OnNavigateX(dirx); break;
                    default: break;
                }
            }
        }

        public override void OnCancelButton()
        {
            // With unapplied changes, confirming closes and discards them. The old values stay in
            // force, and DoInit reloads PlayerPrefs on the next open.
            if (HasAnyChange())
            {
                var msg = Language.GetTheTranslation("UI/Setting/GraphicsSetting/ExitWarning");
                UIManager.Instance.ShowConfirmBox(msg, () =>
                {
                    Close();
                });
            }
            else
            {
                Close();
            }
        }

        public override void OnResetButton()
        {
            var msg = Language.GetTheTranslation("UI/Setting/GraphicsSetting/DefaultSettingTip");
            UIManager.Instance.ShowConfirmBox(msg, () =>
            {
                UseDefaultSetting();
            });
            Undying.Service.SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        public override void OnApplyButton()
        {
            // Without changes, apply only plays the sound and shows no toast.
            if (HasAnyChange())
            {
                ApplyChange();
            }
            Undying.Service.SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        public override void OnOpen()
        {           
            SetTranslatoins();
            _animator?.Play("open");
            DoInit();
			
            // On the boot screen the HUD option is hidden and removed from navigation; elsewhere
            // it is shown and added back before selecting the first button.
            if (inSceneBootScreen.Value == "SceneBootScreen")
            {
                _buttonOptionHUD.gameObject.SetActive(false);
                _buttonGroup.RemoveButton(_buttonOptionHUD);
            }
            else
            {
                _buttonOptionHUD.gameObject.SetActive(true);
                _buttonGroup.AddButton(_buttonOptionHUD);
            }
            _buttonGroup.SelectFirst();
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }


        /// <summary>
        /// Hidden while another page covers it; on uncover, the previous selection is restored.
        /// </summary>
        public override void OnCorvered()
        {
            gameObject.SetActive(false);
        }

        public override void OnUnCorvered()
        {
            gameObject.SetActive(true);
            _buttonGroup.ReselectCurrent();
        }
    }
}
