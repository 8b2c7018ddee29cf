/*
 * Draws the middle section of the cook platform UI from a CookPlatformBehaviour: the background
 * and emission art for the power state, the output item, the placed ingredients, and the power or
 * fuel panel. RefreshBg and RefreshPowerAndFuel both set bgImg.sprite, so the one called last
 * decides the background. outputCache keeps the previous output between RefreshOutput calls, so a
 * rise in output count plays a glow pulse.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Item;
using UnityEngine.UI;
using Undying.Actor;
using Undying.Service;
using Undying.Inventory;
using DG.Tweening;

namespace Undying
{
    public class UICookMidPart : MonoBehaviour
    {
        [Header("图片")]
        public Sprite havePowerBgSprite;
        public Sprite noPowerBgSprite;
        public Sprite havePowerEmissionSprite;
        public Sprite havePowerEmissionGlowSprite;
        public Sprite noPowerEmissionGlowSprite;

        [Header("引用")]
        public GameObject outputRoot;
        public GameObject fuelPanel;
        public GameObject powerPanel;
        public List<UIItemSlot> placeSlots;

        public Image bgImg;
        public Image emissionPartImg;
        public Image emissionPartGlowImg;
        public Image outputImg;
        public Text outputText;
        public Text fuelPanelText;
        public Image powerPanelFill;
        public Text powerText;

        /// <summary>
        /// This starts as ItemInfo.Null and is overwritten on every RefreshOutput, including with
        /// Null when there is no output.
        /// </summary>
        [HideInInspector] public ItemInfo outputCache = ItemInfo.Null;
        public virtual void RefreshOutput(CookPlatformBehaviour platformBehaviour)
        {
            // Glow alpha is reset to 0 on each refresh, so a pulse shows only when
            // PlayGlowAnimation runs in this same call.
            emissionPartGlowImg.color = new Color(1, 1, 1, 0);

            // 输出道具部分
            ItemInfo outputItem = platformBehaviour.GetOutput(out float remainTime);
             
            RefreshBg(platformBehaviour);

            if (!outputItem.Equals(ItemInfo.Null))
            {

                outputRoot.SetActive(true);
                outputImg.sprite = ItemService.GetItemIcon(outputItem.itemId);
                // For example, 3 of an item shows as "X3 " followed by the item name.
                outputText.text = "X" + outputItem.count.ToString() + " " + ItemService.GetItemName(outputItem.itemId);


                // The glow plays only when the count goes up since the last refresh. A cached
                // count of 2 and a new count of 3 pulses, while an equal or lower count does not.
                if (outputItem.count> outputCache.count)
                {
                    PlayGlowAnimation();
                }
            }
            else
            {
                outputRoot.SetActive(false);
            }

            outputCache = outputItem;

        }

        protected void RefreshBg(CookPlatformBehaviour platformBehaviour)
        {
            // emission part
            if (platformBehaviour.HasPower)
            {
                bgImg.sprite = havePowerBgSprite;
                emissionPartImg.gameObject.SetActive(true);
                emissionPartImg.sprite = havePowerEmissionSprite;
                emissionPartGlowImg.sprite = havePowerEmissionGlowSprite;
            }
            else
            {
                bgImg.sprite = noPowerBgSprite;
                emissionPartImg.gameObject.SetActive(false);
                // Without power the emission part is hidden, but the glow image still gets its
                // no-power sprite.
                emissionPartGlowImg.sprite = noPowerEmissionGlowSprite;
            }
        }

        public void RefreshPlace(ItemInfo[] place)
        {
            for (var i = 0; i < placeSlots.Count; i++)
            {
                // place is indexed once for each slot, so it must have at least placeSlots.Count
                // entries.
                placeSlots[i].RefreshWithItemInfo(place[i]);
            }
        }

        public void RefreshPowerAndFuel(CookPlatformBehaviour platformBehaviour)
        {
            // Infinite power hides both panels and forces the powered background, whatever
            // HasPower reports.
            if (platformBehaviour.InifitePower)
            {
                powerPanel.gameObject.SetActive(false);
                fuelPanel.gameObject.SetActive(false);
                bgImg.sprite = havePowerBgSprite;
                return;
            }

            var power = platformBehaviour.RemainingPower;

            // Any case that fails this check falls through to the fuel panel, including a powered
            // platform at zero power.
            if (power > 0 && platformBehaviour.HasPower)
            {
                powerPanel.gameObject.SetActive(true);
                fuelPanel.gameObject.SetActive(false);
                bgImg.sprite = havePowerBgSprite;
                
                // Truncates to one decimal for the label, for example 37.86 gives 37.8; the fill
                // uses the value divided by 100.
                var roundValue = (int) (power * 10 ) / 10f;

                powerPanelFill.fillAmount = power / 100f;
                powerText.text = $"{roundValue}%";
            }
            else
            {
                powerPanel.gameObject.SetActive(false);
                fuelPanel.gameObject.SetActive(true);
                bgImg.sprite = noPowerBgSprite;
                
                // The fuel text is green once enough fuel is held and red otherwise. For example,
                // holding 2 of 3 needed shows "2 / 3" in red.
                if (platformBehaviour.HaveFuelItemCount >= platformBehaviour.NeedFuelItemCount)
                {
                    fuelPanelText.color = Color.green;
                }
                else
                {
                    fuelPanelText.color = Color.red;
                }
                fuelPanelText.text = platformBehaviour.HaveFuelItemCount.ToString() + " / " +
                                     platformBehaviour.NeedFuelItemCount.ToString();
            }
        }


        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void PlayGlowAnimation()
        {
            // The glow fades in over 0.3 s and out over 0.3 s. SetUpdate(true) makes the tweens
            // run on unscaled time, so the pulse still plays while Time.timeScale is 0.
            Sequence glowSq = DOTween.Sequence();

            glowSq.Append(DOTween.To(() => emissionPartGlowImg.color.a, (x) =>
                    emissionPartGlowImg.color = new Color(1, 1, 1, x),
                1, 0.3f).SetUpdate(true));
            glowSq.Append(DOTween.To(() => emissionPartGlowImg.color.a, (x) =>
                    emissionPartGlowImg.color = new Color(1, 1, 1, x),
                0, 0.3f).SetUpdate(true));

            glowSq.SetUpdate(true);
            glowSq.Play();
        }
    }
}
