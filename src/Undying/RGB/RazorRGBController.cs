/*
 * Drives Razer Chroma lighting through ChromaAnimationAPI as a single scene-persistent instance.
 * Awake registers the instance, initializes the SDK and sizes one color buffer per device, and
 * later calls paint every LED of every device the same color. Two coroutines share the output: a
 * base layer that holds or breathes a color, and a one-shot that blinks and then hands control
 * back through a callback. Each start stops the other coroutine, and the base layer is refused
 * while a one-shot is running. The on/off state gates playback and is saved through RGBService.
 */
using UnityEngine;
using ChromaSDK;
using System;
using Undying;
using Undying.Service;
using System.Collections;

namespace Undying.RGB
{
    public class RazorRGBController : MonoBehaviour
    {
        //Applies the specified colors to the Chroma Custom effect

        private static RazorRGBController _instance;
        public static RazorRGBController Instance => _instance;
        static RGBBrandType _brandType => RGBBrandType.Razer;
        bool _initedAPI;
        bool _initedController;
        bool _turnOn;
        /// <summary>
        /// True only after InitController got a successful SDK init; turning off later closes the
        /// API but leaves this flag set.
        /// </summary>
        public bool Existed => _initedController;
        public bool InitedAPI => _initedAPI;

        Coroutine _baseCou;
        Coroutine _oneShotCou;

        int sizeChromaLink;
        int sizeHeadset;
        int sizeKeyboard;
        int sizeKeypad;
        int sizeMouse;
        int sizeMousepad;

        int[] colorsChromaLink;
        int[] colorsHeadset;
        int[] colorsKeyboard;
        int[] colorsKeypad;
        int[] colorsMouse;
        int[] colorsMousepad;

        int[] tempColorsChromaLink;
        int[] tempColorsHeadset;
        int[] tempColorsKeyboard;
        int[] tempColorsKeypad;
        int[] tempColorsMouse;
        int[] tempColorsMousepad;

        void Awake()
        {
            _instance = this;
            // DontDestroyOnLoad keeps the controller and its SDK session across scene loads, and
            // RGBSystem finds it again through Instance.
            DontDestroyOnLoad(this);
            InitController();

            // Buffer sizes come from the SDK: 1D devices use their LED count, 2D devices use rows
            // times columns.
            sizeChromaLink = GetColorArraySize1D(ChromaAnimationAPI.Device1D.ChromaLink);
            sizeHeadset = GetColorArraySize1D(ChromaAnimationAPI.Device1D.Headset);
            sizeKeyboard = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Keyboard);
            sizeKeypad = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Keypad);
            sizeMouse = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Mouse);
            sizeMousepad = GetColorArraySize1D(ChromaAnimationAPI.Device1D.Mousepad);

            colorsChromaLink = new int[sizeChromaLink];
            colorsHeadset = new int[sizeHeadset];
            colorsKeyboard = new int[sizeKeyboard];
            colorsKeypad = new int[sizeKeypad];
            colorsMouse = new int[sizeMouse];
            colorsMousepad = new int[sizeMousepad];

            tempColorsChromaLink = new int[sizeChromaLink];
            tempColorsHeadset = new int[sizeHeadset];
            tempColorsKeyboard = new int[sizeKeyboard];
            tempColorsKeypad = new int[sizeKeypad];
            tempColorsMouse = new int[sizeMouse];
            tempColorsMousepad = new int[sizeMousepad];
        }

        void OnApplicationQuit()
        {
            CloseAPI();
        }

        public void InitController()
        {
            // With RGB disabled, the SDK is not started and Existed stays false.
            if (!RGBService.RGBIsEnable()) return;

            ChromaAnimationAPI._sStreamingAssetPath = Application.streamingAssetsPath;
            _initedController = InitAPI();

            if (_initedController)
            {
                // With no saved state under the brand's name, the device is switched on by
                // default; otherwise the stored on/off choice from RGBService is applied.
                if (!PlayerPrefs.HasKey(_brandType.ToString()))
                {
                    TurnOnOff(true);
                }
                else
                {
                    TurnOnOff(RGBService.GetRGBBrandState(_brandType));
                }
            }
        }

        bool InitAPI()
        {
            _initedAPI = false;
            ChromaAnimationAPI._sStreamingAssetPath = Application.streamingAssetsPath;
            // Only RZRESULT_SUCCESS sets _initedAPI. Missing or unsigned DLLs and any other codes
            // are logged as errors and return false.
            int result = ChromaAnimationAPI.Init();
            switch (result)
            {
                case RazerErrors.RZRESULT_DLL_NOT_FOUND:
                    Debug.LogError(string.Format("Chroma DLL is not found! {0}", RazerErrors.GetResultString(result)));
                    break;
                case RazerErrors.RZRESULT_DLL_INVALID_SIGNATURE:
                    Debug.LogError(string.Format("Chroma DLL has an invalid signature! {0}", RazerErrors.GetResultString(result)));
                    break;
                case RazerErrors.RZRESULT_SUCCESS:
                    Debug.Log("[RGB] Razor Chroma Inited");
                    _initedAPI = true;
                    break;
                default:
                    Debug.LogError(string.Format("Failed to initialize Chroma! {0}", RazerErrors.GetResultString(result)));
                    break;
            }

            return _initedAPI;
        }

        public void CloseAPI()
        {
            // Coroutines are stopped before the SDK shuts down, so none of them pushes colors to a
            // closed API.
            Stop();

            if (_initedAPI)
            {
                ChromaAnimationAPI.StopAll();
                ChromaAnimationAPI.CloseAll();
                int result = ChromaAnimationAPI.Uninit();
                ChromaAnimationAPI.UninitAPI();
                if (result != RazerErrors.RZRESULT_SUCCESS)
                {
                    Debug.LogError("Failed to uninitialize Chroma!");
                }
                // Cleared even when Uninit reports failure, so a later InitAPI starts from
                // scratch.
                _initedAPI = false;
            }
        }

        void Stop()
        {
            if (_baseCou != null)
            {
                StopCoroutine(_baseCou);
                // Handles are nulled as well as stopped, because PlayBaseLayer checks _oneShotCou
                // to decide whether a flash is still running.
                _baseCou = null;
            }

            if (_oneShotCou != null)
            {
                StopCoroutine(_oneShotCou);
                _oneShotCou = null;
            }
        }

        public void TurnOnOff(bool turnOn)
        {
            // _turnOn gates both Play methods. Turning on re-runs InitAPI, and turning off closes
            // the SDK.
            _turnOn = turnOn;
            if (turnOn) InitAPI();
            else CloseAPI();
            RGBService.SetRGBBrandState(RGBBrandType.Razer, turnOn);
        }

        public void PlayBaseLayer(Vector4 toCol, float breathMaxTime = 0f)
        {
            if (!_turnOn) return;

            // A running flash keeps priority; the base color is applied by the flash's callback
            // once it ends.
            if (_oneShotCou != null)
            {
                return;
            }

            Stop();

            // Color channels in 0..1 become 0..255, and the Vector4 narrows to Vector3, dropping
            // alpha. For example, (1, 0.5, 0, 1) becomes (255, 127.5, 0), which ApplyColor
            // truncates to 255, 127, 0.
            _baseCou = StartCoroutine(IE_Base(toCol * 255, breathMaxTime));
        }

        public void PlayOneShot(Vector4 toCol, Action callBack, float blinkTime = 0.2f, int blinkCount = 2)
        {
            if (!_turnOn) return;

            Stop();

            _oneShotCou = StartCoroutine(IE_OneShot(toCol * 255, callBack, blinkTime, blinkCount));
        }

        IEnumerator IE_Base(Vector3 toCol, float breathMaxTime)
        {
            ApplyColor(toCol);
            var waitFrame = new WaitForFixedUpdate();
            // A period of 0 or less applies the color once and ends, leaving it steady.
            bool breath = breathMaxTime > 0;
            bool breathDown = true;
            while (breath)
            {
                float maxTime = breathMaxTime;
                float t;
                Vector3 oriCol = toCol;
                if (breathDown)
                {
                    t = maxTime;
                    // Fades from full to black over breathMaxTime in fixed-update steps, then the
                    // other branch fades back up, alternating until stopped. With a period of 1
                    // and a fixed step of 0.02, each fade takes about 50 steps.
                    while (t >= 0)
                    {
                        float ptg = t / maxTime;
                        Vector3 col = oriCol * ptg;
                        ApplyColor(col);
                        yield return waitFrame;
                        t -= Time.fixedDeltaTime;
                    }
                    breathDown = !breathDown;
                }
                else
                {
                    t = 0;
                    while (t <= maxTime)
                    {
                        float ptg = t / maxTime;
                        Vector3 col = oriCol * ptg;
                        ApplyColor(col);
                        yield return waitFrame;
                        t += Time.fixedDeltaTime;
                    }
                    breathDown = !breathDown;
                }
            }
        }

        IEnumerator IE_OneShot(Vector3 toCol, Action callBack, float blinkTime, int blinkCount)
        {
            var waitFrame = new WaitForFixedUpdate();

            float maxTime = blinkTime;
            // Each blink shows the color for blinkTime and then black for blinkTime; the defaults
            // of 0.2 and 2 blinks take about 0.8 seconds.
            for (int i = 0; i < blinkCount; i++)
            {
                Vector3 oriCol = toCol;
                ApplyColor(oriCol);
                float t = 0;
                while (t <= maxTime)
                {
                    yield return waitFrame;
                    t += Time.fixedDeltaTime;
                }

                ApplyColor(Vector3.zero);
                t = 0;
                while (t <= maxTime)
                {
                    yield return waitFrame;
                    t += Time.fixedDeltaTime;
                }
            }

            // Stop clears _oneShotCou before the callback runs, so a PlayBaseLayer call made from
            // the callback is not refused.
            Stop();

            callBack?.Invoke();
        }

        void ApplyColor(Vector3 col)
        {
            int color = GetColor((int)col.x, (int)col.y, (int)col.z);
            SetColor(colorsChromaLink, color);
            SetColor(colorsHeadset, color);
            SetColor(colorsKeyboard, color);
            SetColor(colorsKeypad, color);
            SetColor(colorsMouse, color);
            SetColor(colorsMousepad, color);

            // Every buffer holds the same packed color. The keyboard buffer goes through
            // SetCustomColorFlag2D before SetEffectKeyboardCustom2D.
            ChromaAnimationAPI.SetEffectCustom1D(0, colorsChromaLink);
            ChromaAnimationAPI.SetEffectCustom1D(1, colorsHeadset);
            ChromaAnimationAPI.SetEffectCustom1D(2, colorsMousepad);
            ChromaAnimationAPI.SetCustomColorFlag2D(0, colorsKeyboard);
            ChromaAnimationAPI.SetEffectKeyboardCustom2D(0, colorsKeyboard);
            ChromaAnimationAPI.SetEffectCustom2D(1, colorsKeypad);
            ChromaAnimationAPI.SetEffectCustom2D(2, colorsMouse);

            void SetColor(int[] deviceKeysCol, int toCol)
            {
                for (int i = 0; i < deviceKeysCol.Length; i++)
                    deviceKeysCol[i] = toCol;
            }
        }

        int GetColor(int r, int g, int b)
        {
            // Packs the channels into the int format that the Chroma custom effects take.
            return ChromaAnimationAPI.GetRGB(r, g, b);
        }

        int GetColorArraySize1D(ChromaAnimationAPI.Device1D device)
        {
            int leds = ChromaAnimationAPI.GetMaxLeds(device);
            return leds;
        }

        int GetColorArraySize2D(ChromaAnimationAPI.Device2D device)
        {
            int rows = ChromaAnimationAPI.GetMaxRow(device);
            int columns = ChromaAnimationAPI.GetMaxColumn(device);
            // For example, a 6-row, 22-column grid needs 132 entries, one per position.
            return rows * columns;
        }
    }
}
