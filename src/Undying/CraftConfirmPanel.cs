/*
 * Shows a confirmation dialog for one craft recipe, where the player picks how many to craft,
 * switches power use on or off and chooses which character does the craft. SetupAction stores the
 * finish callbacks. SetupData caches the platform and option, sets the bench art, title and
 * power-toggle state, fills every section and then activates the object. While enabled, the panel
 * listens to UISystem input events and turns off EventSystem navigation, so left and right input
 * change the count; OnDisable puts both back. Every count change goes through TryChangeCount,
 * which checks materials and power before it commits the count and refreshes the display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class CraftConfirmPanel : MonoBehaviour
    {
        [Header("Output Mat Count")]
        [SerializeField]
        private MaterialCell outputMatCell;

        [SerializeField]
        private Text countText;

        [SerializeField]
        private GameObject countUpArrow;

        [SerializeField]
        private GameObject countDownArrow;

        [SerializeField]
        private Image img_benchType_icon;

        [SerializeField]
        private Image img_benchType_panel;

        [SerializeField]
        private UI_CraftRequirePanel panel_craftRequire;

        [SerializeField]
        private ButtonController btn_mainPlayer;

        [SerializeField]
        private ButtonController btn_partner;

        [SerializeField]
        private ButtonController btn_cancel;

        [SerializeField]
        private ButtonController btn_power;

        [SerializeField]
        private BenchIconConfigAsset benchIconConfig;

        /// <summary>
        /// Recipe option on display. SetupData sets it, and every update and craft call reads it,
        /// so SetupData must run before any input handler fires.
        /// </summary>
        private ICraftOption optionCache;

        /// <summary>
        /// Supplies material counts, power state, durations and power costs, and performs the craft
        /// itself.
        /// </summary>
        private ICraftInfoProvider platformCache;

        /// <summary>
        /// Materials for the current count. SetupData first fills it with the one-craft list, and
        /// UpdateSubMats then overwrites it.
        /// </summary>
        private ItemInfo[] matsCache;

        /// <summary>
        /// Committed craft count. OnCountArrow keeps it within 1..99, and it changes only after
        /// TryChangeCount's checks pass.
        /// </summary>
        private int currCraftCount;

        /// <summary>
        /// Navigation flag captured in OnEnable and written back in OnDisable.
        /// </summary>
        private bool sendNavigationEventsValueCache;

        private readonly List<int> subMatCounts = new List<int>();

        /// <summary>
        /// Whether the craft uses power. It is passed to the duration query, the power-cost display
        /// and the craft call.
        /// </summary>
        private bool _pwrOn;

        private Action craftAction;

        private Action cancelAction;

        private bool pwrOn
        {
            get
            {
                return _pwrOn;
            }
            set
            {
                _pwrOn = value;
                btn_power.text = Language.GetTheTranslation("UI_Craft_EnergySwitch");
            }
        }

        private void Awake()
        {
            // Button clicks go to the same handlers as the UISystem input events, so mouse and
            // controller input pass through the same interactable checks inside each handler.
            btn_mainPlayer.AddListener(OnSubmit);
            btn_partner.AddListener(OnSubmit2);
            btn_cancel.AddListener(OnCancel);
            btn_power.AddListener(OnPwr);
        }

        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.NavigateBtnEvent += OnNavigate;
            UISystem.CancelEvent += OnCancel;
            UISystem.Submit_Sort += OnPwr;
            // The previous navigation setting is saved before it is switched off. Directional
            // input then reaches OnNavigate as count changes instead of moving the UI selection.
            sendNavigationEventsValueCache = EventSystem.current.sendNavigationEvents;
            EventSystem.current.sendNavigationEvents = false;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.NavigateBtnEvent -= OnNavigate;
            UISystem.CancelEvent -= OnCancel;
            UISystem.Submit_Sort -= OnPwr;
            // Restores the value saved in OnEnable rather than forcing navigation on.
            EventSystem.current.sendNavigationEvents = sendNavigationEventsValueCache;
        }

        /// <summary>
        /// The callbacks are kept until replaced. craftAction runs only after a successful craft
        /// and cancelAction on cancel, and each is followed by Close.
        /// </summary>
        public void SetupAction(Action craftAction, Action cancelAction)
        {
            this.craftAction = craftAction;
            this.cancelAction = cancelAction;
        }

        public void SetupData(ICraftInfoProvider craftPlatform, ICraftOption craftOption)
        {
            // Clears the shared public buttons before this dialog takes over input.
            PublicButtonController.Instance().ClearPublicButtons();
            optionCache = craftOption;
            platformCache = craftPlatform;
            BenchType benchType = craftPlatform.GetBenchType;
            img_benchType_icon.sprite = benchIconConfig.GetBenchTypeIcon(benchType);
            img_benchType_panel.sprite = benchIconConfig.GetBenchTypeImage(benchType);
            string titleKey;
            // natureCraftTable and fishingNet have their own headline keys, and every other bench
            // type uses the cooking headline. The translated text is a format string whose {0}
            // receives the option title.
            switch (benchType)
            {
                case BenchType.natureCraftTable:
                    {
                        titleKey = "UI_CraftUI_Plant_Confirm";
                        break;
                    }
                case BenchType.fishingNet:
                    {
                        titleKey = "UI/FishingNet/Confirm/Title";
                        break;
                    }
                default:
                    titleKey = "UI_Cook_Confirm_Headline";
                    break;
            }
            matsCache = craftPlatform.GetMaterials(craftOption.RecipeId, 1);
            var targetItem = craftOption.TargetItem;
            outputMatCell.UpdateContent(new MaterialCellData
            {
                name = string.Format(LanguageService.GetTranslation(titleKey), craftOption.GetTitle()),
                icon = ItemService.GetItemIcon(targetItem.Item1)
            }, false, true);
            // Three power modes. With infinite power that can be spent, the toggle is hidden and
            // power is forced on. With finite power, the toggle is shown, locked if the option
            // forces power, and starts on only when forced. Otherwise the toggle is hidden and
            // power is off.
            if (platformCache.InfinitePower && platformCache.CanCostPower)
            {
                btn_power.gameObject.SetActive(false);
                pwrOn = true;
            }
            else if (platformCache.HasPower && platformCache.CanCostPower)
            {
                btn_power.gameObject.SetActive(true);
                // HasPower is true in this branch, so the toggle starts interactable unless the
                // option forces power.
                btn_power.interactable = platformCache.HasPower;
                if (optionCache.ForceNeedPower)
                {
                    btn_power.interactable = false;
                }
                pwrOn = optionCache.ForceNeedPower;
            }
            else
            {
                btn_power.gameObject.SetActive(false);
                pwrOn = false;
            }
            // Starting at 1 also fills in materials, time and power cost; if even one craft cannot
            // be afforded the count still shows 1 and the dialog still opens.
            currCraftCount = 1;
            UpdateCountPart();
            UpdateSubMats();
            UpdateTimeCost();
            UpdatePowerCost(platformCache.RemainingPower, platformCache.GetCraftPowerCost(optionCache.RecipeId, 1));
            // Running the count check for 1 also applies the power rules. If optional power does
            // not cover one craft, the toggle is disabled and power switched off. If materials are
            // short, a tip appears and nothing changes.
            TryChangeCount(1);
            RefreshButton();
            // If the object was inactive, activating it triggers OnEnable, which subscribes the
            // input handlers.
            base.gameObject.SetActive(true);
        }

        private void UpdateSubMats()
        {
            // Reads the needs for the current count and pairs each material with the amount the
            // platform reports as held.
            matsCache = platformCache.GetMaterials(optionCache.RecipeId, currCraftCount);
            var mats = matsCache.Select(x => new MaterialInfo
            {
                itemId = x.itemId,
                needCount = x.count,
                haveCount = platformCache.GetHaveMaterialCount(x.itemId)
            }).ToArray();
            panel_craftRequire.SetMatRequire(mats, 1);
        }

        private void UpdateCountPart()
        {
            // The arrows are set only when materials for the current count suffice. OnlyOne
            // options hide both, and the down arrow appears only above 1. Example: count 3,
            // materials enough, not OnlyOne gives both arrows and "+3". When materials are short,
            // both arrows hide and a red "+1" shows. OnNavigate checks these arrows, so they also
            // gate controller input.
            if (platformCache.CheckMaterialsEnough(optionCache.RecipeId, currCraftCount))
            {
                if (optionCache.OnlyOne)
                {
                    countUpArrow.SetActive(false);
                    countDownArrow.SetActive(false);
                }
                else
                {
                    countUpArrow.SetActive(true);
                    countDownArrow.SetActive(currCraftCount > 1);
                }
                countText.text = string.Format("+{0}", currCraftCount);
            }
            else
            {
                countUpArrow.SetActive(false);
                countDownArrow.SetActive(false);
                countText.text = "<color=red>+1</color>";
            }
        }

        private void UpdateTimeCost()
        {
            UseTimeFactor timeFactor = optionCache.TimeFactor;
            string content = null;
            // The duration depends on both the count and the power flag, so this must be called
            // again after either changes.
            float craftDuration = platformCache.GetCraftDuration(optionCache.RecipeId, currCraftCount, pwrOn);
            switch (timeFactor)
            {
                // Minute durations arrive in a unit divided by 60 and show with a leading minus
                // and one decimal, so 90 becomes "-1.5". Day durations show unchanged. Any other
                // factor leaves content null.
                case UseTimeFactor.min:
                    craftDuration /= 60f;
                    content = "-" + craftDuration.ToString("F1") + " " + LanguageService.GetTranslation("UI_CraftUI_Min");
                    break;
                case UseTimeFactor.day:
                    content = craftDuration.ToString("F1") + " " + LanguageService.GetTranslation("UI_CraftUI_Day");
                    break;
            }
            panel_craftRequire.SetTimeCost(content);
        }

        private void UpdatePowerCost(float remainPower, float cost)
        {
            // The power section appears only when the platform has power and may spend it.
            // Infinite power shows the special display and skips the numeric cost.
            if (platformCache.HasPower && platformCache.CanCostPower)
            {
                panel_craftRequire.ShowPower(show: true);
                if (platformCache.InfinitePower)
                {
                    panel_craftRequire.SetPowerCostSpecial(true, optionCache.ForceNeedPower);
                    return;
                }
                panel_craftRequire.SetPowerCost(cost, remainPower, pwrOn, optionCache.ForceNeedPower);
            }
            else
            {
                panel_craftRequire.ShowPower(show: false);
            }
        }

        public void RefreshButton()
        {
            // Labels and enables the two craft buttons from the main player's member type. The
            // first button always crafts as the main player. The partner button is enabled for
            // MemberType.Anling only when a partner exists and is always disabled for
            // MemberType.Cody. Any other member type leaves both buttons as they were.
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            IPartner partnerPlayer = CharacterService.GetPartnerPlayer();
            MemberType memberType = mainPlayer.GetMemberType();
            switch (memberType)
            {
                case MemberType.Anling:
                    btn_mainPlayer.text = Language.GetTheTranslation("Anling");
                    btn_partner.text = Language.GetTheTranslation("Cody");
                    btn_mainPlayer.interactable = true;
                    btn_partner.interactable = partnerPlayer != null;
                    break;
                case MemberType.Cody:
                    btn_mainPlayer.text = Language.GetTheTranslation("Cody");
                    btn_partner.text = Language.GetTheTranslation("Anling");
                    btn_mainPlayer.interactable = true;
                    btn_partner.interactable = false;
                    break;
            }
        }

        private void Close()
        {
            base.gameObject.SetActive(false);
        }

        private void HandlePlayerCraft(MemberType role)
        {
            // The platform performs the craft using the role, option, count and power flag. On any
            // non-success result, its fail reason is shown as a tip and the panel stays open.
            CraftResult craftResult = platformCache.HandlePlayerCraft(role, optionCache, currCraftCount, pwrOn, out string failReason);
            if (craftResult != CraftResult.Success)
            {
                UIService.ShowHudTip(failReason);
                return;
            }
            // The callback runs before Close, so it sees the panel still active.
            craftAction?.Invoke();
            Close();
        }

        private void TryChangeCount(int nextCraftCount)
        {
            // Materials are checked first. If they are short for the candidate count, a tip
            // appears and the committed count stays as it was.
            if (!platformCache.CheckMaterialsEnough(optionCache.RecipeId, nextCraftCount))
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI/Craft/NotEnoughMaterial"));
                return;
            }
            float remainingPower = platformCache.RemainingPower;
            float craftPowerCost = platformCache.GetCraftPowerCost(optionCache.RecipeId, nextCraftCount);
            bool hasEnoughPower = remainingPower >= craftPowerCost;
            // With optional power, the toggle follows whether remaining power covers the new cost,
            // and power is switched off if it no longer does. Example: remaining 10, cost 12 for
            // count 3 disables the toggle, turns power off and still accepts 3. With forced power,
            // a shortfall rejects the count.
            if (!optionCache.ForceNeedPower)
            {
                btn_power.interactable = hasEnoughPower;
                if (pwrOn && !hasEnoughPower)
                {
                    pwrOn = false;
                }
            }
            else if (!hasEnoughPower)
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI_Craft_NoPower"));
                return;
            }
            // The refresh comes after the power check because UpdateTimeCost reads pwrOn, which
            // may just have been cleared.
            currCraftCount = nextCraftCount;
            UpdateCountPart();
            UpdateSubMats();
            UpdateTimeCost();
            UpdatePowerCost(remainingPower, craftPowerCost);
        }

        public void OnSubmit()
        {
            // The interactable check keeps a disabled button inert for both clicks and the submit
            // input event.
            if (btn_mainPlayer.IsInteractable)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                HandlePlayerCraft(mainPlayer.GetMemberType());
                SoundsManager.PlayMenuHighLightSound();
            }
        }

        public void OnSubmit2()
        {
            // Reached only while the partner button is interactable, which RefreshButton allows in
            // its handled cases only when a partner exists.
            if (btn_partner.IsInteractable)
            {
                IPartner partnerPlayer = CharacterService.GetPartnerPlayer();
                HandlePlayerCraft(partnerPlayer.GetMemberType());
                SoundsManager.PlayMenuHighLightSound();
            }
        }

        public void OnNavigate(Vector2 direction)
        {
            // Only the horizontal axis counts: right steps up and left steps down, each only while
            // its arrow is visible. Hidden arrows (OnlyOne, short materials, count at 1) block the
            // step.
            if (direction.x > 0f)
            {
                if (countUpArrow.activeSelf)
                {
                    OnCountArrow(1);
                }
            }
            else if (direction.x < 0f && countDownArrow.activeSelf)
            {
                OnCountArrow(-1);
            }
        }

        public void OnCancel()
        {
            cancelAction?.Invoke();
            Close();
        }

        public void OnCountArrow(int delta)
        {
            if (!optionCache.OnlyOne)
            {
                // The candidate count is clamped to 1..99 and then validated. At 99, pressing up
                // re-validates 99.
                int nextCraftCount = Mathf.Clamp(currCraftCount + delta, 1, 99);
                TryChangeCount(nextCraftCount);
            }
        }

        public void OnPwr()
        {
            // The toggle flips only while visible and interactable. Only time and power displays
            // change, because materials do not depend on power.
            if (btn_power.gameObject.activeSelf && btn_power.IsInteractable)
            {
                pwrOn = !pwrOn;
                float remainingPower = platformCache.RemainingPower;
                float craftPowerCost = platformCache.GetCraftPowerCost(optionCache.RecipeId, currCraftCount);
                UpdateTimeCost();
                UpdatePowerCost(remainingPower, craftPowerCost);
            }
        }

        public void SwitchInputKeyManual(InputDeviceModel deviceModel)
        {
        }
    }
}
