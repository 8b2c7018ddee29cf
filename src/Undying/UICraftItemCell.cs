/*
 * A reusable grid cell for one craft option. SetupData stores the option, three craftability flags
 * and the row, and picks a background from the first failing check, with level checked before
 * materials or power. It dims the icon when the level blocks crafting, shows the yield when it is
 * above one, and rebuilds the event trigger with a single Select entry. Hide clears all stored
 * state and deactivates the cell. OnSelect and OnDeselect only toggle the highlight object.
 */
namespace Undying {
    using UnityEngine;
    using UnityEngine.UI;

    public class UICraftItemCell : MonoBehaviour {
        [SerializeField]
        private Image bg;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private GameObject highlight;
        [SerializeField]
        private GameObject cooperateTag;
        [SerializeField]
        private Text countText;
        [SerializeField]
        private UnityEngine.EventSystems.EventTrigger trigger;

        [SerializeField]
        private Sprite bgNormalSprite;
        [SerializeField]
        private Sprite bgNoMatSprite;
        [SerializeField]
        private Sprite bgNoLevelSprite;

        /// <summary>
        /// Null after Hide, with Row set to -1, so a reader can tell a cell is unused.
        /// </summary>
        public ICraftOption Data { get; private set; }
        public bool LevelCanCraft { get; private set; }
        public bool MatCanCraft { get; private set; }
        public bool PowerCanCraft { get; private set; }
        public int Row { get; private set; }

        private void Awake() {
            // Cells start unhighlighted.
            highlight.SetActive(false);
        }

        public void SetupData(ICraftOption data, bool levelCanCraft, bool matCanCraft, bool pwrCanCraft, bool isCooperate, int row, UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData> selectEvent) {
            Data = data;
            LevelCanCraft = levelCanCraft;
            MatCanCraft = matCanCraft;
            PowerCanCraft = pwrCanCraft;
            Row = row;

            // Item1 of the target tuple is passed to GetItemIcon; Item2 is the produced count.
            var item = data.TargetItem;
            this.icon.sprite = Service.ItemService.GetItemIcon(item.Item1);

            // A level failure wins over everything else. Level false with materials missing shows
            // the no-level sprite. Level true with power missing shows the no-materials sprite.
            if (levelCanCraft && matCanCraft && pwrCanCraft) {
                bg.sprite = bgNormalSprite;
            } else if (!levelCanCraft) {
                bg.sprite = bgNoLevelSprite;
            } else if (!matCanCraft || !pwrCanCraft) {
                bg.sprite = bgNoMatSprite;
            }

            if (levelCanCraft) {
                icon.color = Color.white;
            } else {
                // Icon alpha drops to 0.3 only when the level check fails.
                icon.color = new Color(1, 1, 1, 0.3f);
            }

            // A yield of 3 shows "+3"; a yield of 1 or less shows nothing.
            if (item.Item2 > 1) {
                countText.text = string.Format("+{0}", item.Item2);
            } else {
                countText.text = string.Empty;
            }

            this.cooperateTag.SetActive(isCooperate);

            UnityEngine.EventSystems.EventTrigger.Entry select = new UnityEngine.EventSystems.EventTrigger.Entry();
            select.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
            select.callback.AddListener(selectEvent);
            // Clearing first keeps a reused cell from keeping the previous setup's select
            // listener.
            trigger.triggers.Clear();
            trigger.triggers.Add(select);

            this.gameObject.SetActive(true);
        }

        public void Hide() {
            Data = null;
            LevelCanCraft = false;
            MatCanCraft = false;
            PowerCanCraft = false;
            Row = -1;
            gameObject.SetActive(false);
        }

        public void OnSelect() {
            highlight.SetActive(true);
        }

        public void OnDeselect() {
            highlight.SetActive(false);
        }
    }
}
