/*
 * Lets the player tune gamma on a 0–100 slider, previewing it on two images through one private
 * material copy. Holding horizontal navigation steps the slider once, then after a short wait
 * Update moves it at an accelerating speed until release. Confirming stores the value in
 * PlayerPrefs and sends value/100 to GlobalGammaVolume. Closing either closes the dialog or, when
 * shown as a page, opens the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniUI;

namespace Undying
{
    public class GammaAdjustPage : UIPage
    {
        /// <summary>
        /// With these values, holding a direction waits 0.3 s, then speed rises from 10 at 200 per
        /// second and caps at 150 after (150-10)/200 = 0.7 s.
        /// </summary>
        const float k_pressingWaitTime = 0.3f;
        const float k_pressingStartSpeed = 10f;
        const float k_pressingAccel = 200f;
        const float k_pressingMaxSpeed = 150f;

        public Slider SliderPercent;
        public Text PercentText;
        public Image PreviewImage1;
        public Image PreviewImage2;
        public Transform CancelButton;


        /// <summary>
        /// A copy shared by both preview images, so the preview never edits the original material.
        /// OnDestroy destroys it.
        /// </summary>
        private Material _gammaUIMaterial;
        private int _pressingDir;
        private float _pressingTimer;
        private float _pressingSpeed;
        /// <summary>
        /// A float accumulator for held navigation, so fractional per-frame steps add up even if
        /// the slider rounds what it stores.
        /// </summary>
        private float _sliderValue;


        private void DoInit()
        {
            // The material copy and the listener are created only on the first open; later opens
            // just reload the saved value.
            if(_gammaUIMaterial == null)
            {
                _gammaUIMaterial = new Material(PreviewImage1.material);
                PreviewImage1.material = _gammaUIMaterial;
                PreviewImage2.material = _gammaUIMaterial;
                SliderPercent.onValueChanged.AddListener(OnSliderMove);
            }

            // Defaults to 50. Setting the value fires onValueChanged when it differs, which
            // refreshes the text and the preview.
            SliderPercent.value = PlayerPrefs.GetInt("gamma_percent", 50);
        }

        private void OnDestroy()
        {
            SliderPercent.onValueChanged.RemoveAllListeners();
            Destroy(_gammaUIMaterial);
            _gammaUIMaterial = null;
        }

        private void Update()
        {
            if(_pressingDir != 0)
            {
                float dt = Time.unscaledDeltaTime;
                // No movement during the wait; a short press only produces the single step from
                // DoNavigateStart.
                if(_pressingTimer < k_pressingWaitTime)
                {
                    _pressingTimer += dt;
                    return;
                }

                _pressingSpeed += k_pressingAccel * dt;
                if (_pressingSpeed > k_pressingMaxSpeed)
                {
                    _pressingSpeed = k_pressingMaxSpeed;
                }

                // Example: at speed 150 with dt 0.02, the slider moves by 3 per frame in the held
                // direction.
                _sliderValue += _pressingDir * _pressingSpeed * dt;
                SliderPercent.value = _sliderValue;
 
            }
        }

        public void DoNavigateStart(int dirx)
        {
            if (dirx != 0)
            {
                // Applies an immediate one-unit step, then seeds the accumulator from the slider's
                // resulting value.
                SliderPercent.value += dirx;
                _pressingDir = dirx;
                _pressingSpeed = k_pressingStartSpeed;
                _sliderValue = SliderPercent.value;
                _pressingTimer = 0f;
            }
        }

        public void DoNavigateCancelled()
        {
            _pressingDir = 0;
            _pressingSpeed = k_pressingStartSpeed;
            _pressingTimer = 0f;
        }

        public void DoConfirm()
        {
            // Stored as an int, so any fraction is truncated; the live gamma still uses the
            // unrounded value.
            PlayerPrefs.SetInt("gamma_percent", (int)SliderPercent.value);
            GlobalGammaVolume.Instance.SetGamma(SliderPercent.value / 100f);
        }

        public void OnSliderMove(float value)
        {
            PercentText.text = string.Format("{0}", value);
            // The shader property takes the 0–1 range, so 50 becomes 0.5.
            _gammaUIMaterial.SetFloat("_GammaRange", value / 100f);
        }

        public void ResetSlider()
        {
            SliderPercent.value = 50f;
        } 

        public void OnConfirm()
        {
            DoConfirm();
            CloseOrContinue();
        }

        public void OnCancel()
        {
            CloseOrContinue();
        }

        public override void OnOpen()
        {
            base.OnOpen();
            DoInit();
            // The cancel button only makes sense as a dialog; as a master page, OnCancelButton
            // ignores cancel.
            CancelButton.gameObject.SetActive(this.IsDialog);
        }

        public override void OnCancelButton()
        {
            if (IsDialog)
            {
                CloseOrContinue();
            }
        }

        public override void OnNavigatePressingPerformed(int dirx, int diry)
        {
            DoNavigateStart(dirx);
        }

        public override void OnNavigatePressingCancelled()
        {
            DoNavigateCancelled();
        }

        public override void OnSubmitButton()
        {
            DoConfirm();
            CloseOrContinue();
        }

        public override void OnResetButton()
        {
            var msg = Language.GetTheTranslation("UI/BrightnessSetting/DefaultSettingTip");
            // Stops any held repeat so it cannot keep moving the slider while the reset box is
            // open.
            _pressingDir = 0;
            UIManager.Instance.ShowConfirmBox(msg, ResetSlider);
            Undying.Service.SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        public void CloseOrContinue()
        {
            if (IsDialog)
            {
                Close();
            }
            else
            {
                UIManager.Instance.OpenMasterPage("MainMenu", null);
            }
        }
    }

}
