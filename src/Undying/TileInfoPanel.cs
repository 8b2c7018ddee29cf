/*
 * Fills the world-map info panel for either a location or a dungeon: name, picture, danger label,
 * weather and horde icons, the tracking-info status, and a row of resource slots. It also slides
 * the panel in and out with DOTween. Awake collects the resource slots once, and both Refresh and
 * RefreshDungeon rely on that list. Refresh sets the description first and then calls
 * ShowZombieIcon, which replaces it with a horde warning when a herd is present, so the order of
 * those calls decides the final text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;
using Undying.Plants;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine.UI;

namespace Undying
{
    public class TileInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private Text locationNameText;

        [SerializeField]
        private Image locationPicImage;

        [SerializeField]
        private Transform iconLayout;

        [SerializeField]
        private Sprite waterIcon;

        [SerializeField]
        private Sprite woodIcon;

        [SerializeField]
        private Sprite plantIcon;

        [SerializeField]
        private Sprite mushroomIcon;

        [SerializeField]
        private Sprite oreIcon;

        [SerializeField]
        private Sprite fishIcon;

        [SerializeField]
        private Sprite meatIcon;

        [SerializeField]
        private Sprite foodIcon;

        [SerializeField]
        private Sprite medicineIcon;

        [SerializeField]
        private Sprite toolIcon;

        [SerializeField]
        private Sprite weaponIcon;

        [SerializeField]
        private Sprite otherIcon;

        [SerializeField]
        private Text descriptionText;

        [SerializeField]
        private Text dangerStateText;

        [SerializeField]
        private Text titleSupplies;

        [SerializeField]
        private Transform startPos;

        [SerializeField]
        private Transform endPos;

        [SerializeField]
        private Image weatherIcon;

        [SerializeField]
        private Image zombieIcon;

        [SerializeField]
        private Image robotIcon;

        [SerializeField]
        private Sprite rainIconSprite;

        [SerializeField]
        private Sprite poisonFogIconSprite;

        [SerializeField]
        private Sprite sunnyIconSprite;

        [SerializeField]
        private Image mainCharacterHeadIcon;

        [SerializeField]
        private Text locationInfoText;

        [SerializeField]
        private GameObject stillHaveInfoIcon;

        [SerializeField]
        private GameObject noInfoIcon;

        /// <summary>
        /// Built in Awake from iconLayout's children in child order. RefreshResourceInfo pairs slot
        /// i with resource i, so the child order sets the display order.
        /// </summary>
        private List<LocationResourceItem> exploreIcons;

        [SerializeField]
        private SpriteAtlas locationPicAtlas;

        /// <summary>
        /// Supplies the per-location include-information lists read by
        /// GetLocationIncludeInformations.
        /// </summary>
        [SerializeField]
        private LocationDatabase locationDatabase;

        private void Awake()
        {
            void FindAllResourceInfoIcons()
            {
                // The null check makes a second call a no-op, so slots are never added twice.
                if (exploreIcons == null)
                {
                    exploreIcons = new List<LocationResourceItem>();
                    for (var i = 0; i < iconLayout.childCount; i++)
                    {
                        exploreIcons.Add(iconLayout.GetChild(i).GetComponent<LocationResourceItem>());
                    }
                }
            }
            
            FindAllResourceInfoIcons();
        }

        private void ShowWeatherIcon(string locationId)
        {
            var weatherState = WeatherSystem.GetRainStateByLocationId(locationId);
            // Rain and HeavyRain share one sprite. Every other state shows the sunny sprite.
            switch (weatherState)
            {
                case WeatherStateType.Rain:
                case WeatherStateType.HeavyRain:
                    weatherIcon.sprite = rainIconSprite;
                    break;
                case WeatherStateType.PoisonFog:
                    weatherIcon.sprite = poisonFogIconSprite;
                    break;
                default:
                    weatherIcon.sprite = sunnyIconSprite;
                    break;
            }

            // Always reactivated here because RefreshDungeon hides this icon.
            weatherIcon.gameObject.SetActive(true);
        }

        private void ShowZombieIcon(string locationId)
        {
            var hasHerd = ZombieService.CheckLocationHasHerd(locationId);
            // Only a herd changes the description. Without one, the text Refresh set just before
            // is kept.
            if (hasHerd)
            {
                descriptionText.text = Language.GetTheTranslation("BigMap_Horde_Warning_New");
            }
            zombieIcon.gameObject.SetActive(hasHerd);
        }

        private void ShowRobotIcon(string locationId)
        {
        }

        /// <summary>
        /// Linear search by exact id, and the first match wins. It returns null when nothing
        /// matches, which the caller treats like an empty list.
        /// </summary>
        private List<LocationInformation> GetLocationIncludeInformations(string locationId)
        {
            var list = locationDatabase.LocationIncludeInformationDatas;
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].locationId == locationId)
                {
                    return list[i].Informations;
                }
            }

            return null;
        }

        private void ShowDungeonInfo()
        {
            // The dungeon view always shows the highlighted "info available" state and never
            // counts tracking data.
            mainCharacterHeadIcon.sprite = HUD_RoleUI.Instance.GetMainRoleController().GetHeadSprite();
            locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/DungeonBubble");
            // This color is the one used for every "info available" state in this class. "No more
            // info" states use white instead.
            locationInfoText.color = new Color(0.9647059f, 0.56078434f, 0.0f);
            stillHaveInfoIcon.SetActive(true);
            noInfoIcon.SetActive(false);
        }

        private void ShowIfHaveInfoInLocation(string locationId)
        {
            mainCharacterHeadIcon.sprite = HUD_RoleUI.Instance.GetMainRoleController().GetHeadSprite();
            // The prison id is handled before the database lookup and always reports info
            // available.
            if (locationId == "Location_Prison")
            {
                locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/Prison");
                locationInfoText.color = new Color(0.9647059f, 0.56078434f, 0.0f);
                stillHaveInfoIcon.SetActive(true);
                noInfoIcon.SetActive(false);
                return;
            }

            var includeInformations = GetLocationIncludeInformations(locationId);
            if (includeInformations == null || includeInformations.Count == 0)
            {
                locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/NoMoreInfo");
                locationInfoText.color = Color.white;
                noInfoIcon.SetActive(true);
                stillHaveInfoIcon.SetActive(false);
                return;
            }

            // Each entry can add up to two needed items, one for direction and one for distance.
            // trackCountHaveArrow counts those GameLocationService already reports as known. For
            // example, if entry A needs both and entry B needs direction only, the total is 3.
            // Knowing only A's direction gives 1, which lands on the partial "HaveInfo" case.
            var totalNeedTrackCount = 0;
            var trackCountHaveArrow = 0;
            foreach (var information in includeInformations)
            {
                var includeLocationId = information.locationId;
                var needDirection = information.directionInformationGot;
                var needDistance = information.distanceInformationGot;

                if (needDirection)
                {
                    totalNeedTrackCount++;
                    if (GameLocationService.CheckLocationHaveInformation(includeLocationId,
                        LocationInformationType.Direction))
                    {
                        trackCountHaveArrow++;
                    }
                }

                if (needDistance)
                {
                    totalNeedTrackCount++;
                    if (GameLocationService.CheckLocationHaveInformation(includeLocationId,
                        LocationInformationType.Distance))
                    {
                        trackCountHaveArrow++;
                    }
                }
            }

            // Everything known gives "NoMoreInfo". This includes entries that need nothing, since
            // 0 == 0.
            if (totalNeedTrackCount == trackCountHaveArrow)
            {
                locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/NoMoreInfo");
                locationInfoText.color = Color.white;
                noInfoIcon.SetActive(true);
                stillHaveInfoIcon.SetActive(false);
                return;
            }

            // Nothing known yet gives "StillHaveInfo". Anything in between falls through to
            // "HaveInfo" below.
            if (trackCountHaveArrow == 0)
            {
                locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/StillHaveInfo");
                locationInfoText.color = new Color(0.9647059f, 0.56078434f, 0.0f);
                stillHaveInfoIcon.SetActive(true);
                noInfoIcon.SetActive(false);
                return;
            }

            locationInfoText.text = LanguageService.GetTranslation("UI/WorldMap/HaveInfo");
            locationInfoText.color = new Color(0.9647059f, 0.56078434f, 0.0f);
            noInfoIcon.SetActive(false);
            stillHaveInfoIcon.SetActive(true);
        }

        /// <summary>
        /// Refreshes the panel for an ordinary location. The picture name comes from the id:
        /// "Location_Prison" becomes "LocationPic_Prison" in the atlas.
        /// </summary>
        public void Refresh(string locationId, ResourceStatisticsInfo[] availableResourceInfos)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);

            locationNameText.text = LanguageService.GetTranslation(locationDefine.nameTerm);

            var locationPicName = locationId.Replace("Location_", "LocationPic_");
            locationPicImage.sprite = locationPicAtlas.GetSprite(locationPicName);

            // Danger checks run in order. A herd always gives Lv4 red, even for an unvisited
            // place. Otherwise an unvisited place gives Lv0 gray. Only visited places get a
            // computed level.
            if (ZombieService.CheckLocationHasHerd(locationId))
            {
                dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv4");
                dangerStateText.color = Color.red;
            }
            else if (!GameWorldBase.Instance.passedLocation.Contains(GameLocationService.GetPositionByLocationId(locationId).Value))
            {
                dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv0");
                dangerStateText.color = Color.gray;
            }
            else
            {
                var dangerLevel = GameLocationService.CalculateLocationDangerLevel(locationId);
                switch (dangerLevel)
                {
                    case LocationDangerLevel.Normal:
                        dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv2");
                        dangerStateText.color = Color.yellow;
                        break;
                    case LocationDangerLevel.Dangerous:
                        dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv3");
                        dangerStateText.color = new Color(1, 0.6f, 0);
                        break;
                    case LocationDangerLevel.Safe:
                        dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv1");
                        dangerStateText.color = Color.green;
                        break;
                    // Any other level leaves the text and color from the previous refresh in
                    // place.
                    default:
                        break;
                }
            }

            ShowIfHaveInfoInLocation(locationId);
            RefreshResourceInfo(availableResourceInfos);

            // The title color and text are set on every call because RefreshDungeon uses yellow
            // and a different term on the same panel.
            titleSupplies.color = Color.gray;
            titleSupplies.text = LanguageService.GetTranslation("UI/WorldMap/Supplies");
            descriptionText.text = Language.GetTheTranslation(locationDefine.descriptionTerm);

            ShowWeatherIcon(locationId);
            ShowZombieIcon(locationId);
        }
        
        /// <summary>
        /// 副本的刷新
        /// </summary>
        /// <param name="locationId"></param>
        public void RefreshDungeon(string locationId, string dungeonId)
        {
            // Uses a generic title, the plain "LocationPic" sprite and a fixed Lv0 danger label
            // instead of values derived from the location. The weather and horde icons are hidden,
            // and Refresh turns them back on.
            locationNameText.text =
                LanguageService.GetTranslation("UI/WorldMap/DGInfo/Title");

            locationPicImage.sprite = locationPicAtlas.GetSprite("LocationPic");

            dangerStateText.text = LanguageService.GetTranslation("UI/WorldMap/Danger/Lv0");
            dangerStateText.color = Color.gray;

            descriptionText.text = Language.GetTheTranslation("UI_Map_Loc_DG_Intro");

            titleSupplies.color = Color.yellow;
            titleSupplies.text = LanguageService.GetTranslation("UI/WorldMap/SuppliesDes");

            zombieIcon.gameObject.SetActive(false);
            weatherIcon.gameObject.SetActive(false);
            
            // The resources come from DungeonService for this location and dungeon pair rather
            // than from the caller.
            var availableResourceInfos = DungeonService.GetDungeonResourceStatisticsInfo(locationId, dungeonId);
            ShowDungeonInfo();
            RefreshResourceInfo(availableResourceInfos);
        }

        /// <summary>
        /// Slot i shows resource i. Resources beyond the slot count are not shown, and unused slots
        /// are hidden. For example, 5 slots with 3 resources shows slots 0 to 2 and hides slots 3
        /// and 4. The label key is built from the enum name. This needs Awake to have run and a
        /// non-null array.
        /// </summary>
        private void RefreshResourceInfo(ResourceStatisticsInfo[] availableResourceInfos)
        {
            for (var i = 0; i < exploreIcons.Count; i++)
            {
                if (i < availableResourceInfos.Length)
                {
                    var icon = GetResourceIcon(availableResourceInfos[i].ResourceType);
                    var text =
                        Language.GetTheTranslation(
                            $"Dialog_Map2/InfoPanel/ItemIcon/{availableResourceInfos[i].ResourceType.ToString()}");
                    exploreIcons[i].SetText(text);
                    exploreIcons[i].SetIcon(icon);
                    exploreIcons[i].SetRedPointMark(availableResourceInfos[i].WithRedPointMark);
                    exploreIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    exploreIcons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Tree maps to the wood sprite. Any enum value not listed throws
        /// ArgumentOutOfRangeException, which stops RefreshResourceInfo partway through its slots.
        /// </summary>
        private Sprite GetResourceIcon(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Water:
                    return waterIcon;
                case ResourceType.Tree:
                    return woodIcon;
                case ResourceType.Plant:
                    return plantIcon;
                case ResourceType.Mushroom:
                    return mushroomIcon;
                case ResourceType.Ore:
                    return oreIcon;
                case ResourceType.Fish:
                    return fishIcon;
                case ResourceType.Meat:
                    return meatIcon;
                case ResourceType.Food:
                    return foodIcon;
                case ResourceType.Medicine:
                    return medicineIcon;
                case ResourceType.Tool:
                    return toolIcon;
                case ResourceType.Weapon:
                    return weaponIcon;
                case ResourceType.Other:
                    return otherIcon;

                default:
                    throw new ArgumentOutOfRangeException(nameof(resourceType), resourceType, null);
            }
        }

        public void Show()
        {
            // The target is the marker's localPosition, so the marker must share the panel's
            // parent space. OutBack with overshoot 1 passes endPos slightly before settling.
            // SetUpdate(true) runs the tween on unscaled time, so it still plays while timeScale
            // is 0.
            transform.DOLocalMove(endPos.localPosition, 0.6f).SetEase(Ease.OutBack, 1f).SetUpdate(true);
        }

        public void Hide()
        {
            // Slides back to startPos over the same 0.6 s on unscaled time, using DOTween's
            // default ease with no overshoot.
            transform.DOLocalMove(startPos.localPosition, 0.6f).SetUpdate(true);
        }
    }
}
