/*
 * Shows a single location on the map and holds the data attached to it: a name label, an icon, a
 * marker for undiscovered places, the location id, the owning slot and a cached array of resource
 * statistics. Callers push values in through setters and read them back through properties.
 * Refresh greys out the icon and name together, and the Selectable component is looked up once in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.World;

namespace Undying
{
    public class LocationUI : MonoBehaviour
    {
        [SerializeField] private Text locationNameText;
        [SerializeField] private Image icon;
        [SerializeField] private Image img_discovered;
        private string _locationId;
        
        /// <summary>
        /// Stored by reference as given; ResourceInfo hands back that same array.
        /// </summary>
        private ResourceStatisticsInfo[] _resourceInfoCache;
        public ResourceStatisticsInfo[] ResourceInfo => _resourceInfoCache;
        
        public LocationSlot ParentSlot { get; set; }
        public Selectable Selectable { get; private set; }

        public string LocationName
        {
            // An empty or null name hides the label object instead of setting blank text, so the
            // getter then returns whatever text was last set.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    locationNameText.gameObject.SetActive(false);
                }
                else
                {
                    locationNameText.gameObject.SetActive(true);
                    locationNameText.text = value;
                }
            }
            get { return locationNameText.text; }
        }

        public string LocationId => _locationId;

        private void Awake()
        {
            // Cached here, so it stays null if the GameObject has no Selectable component.
            Selectable = GetComponent<Selectable>();
        }

        public void SetLocationSlot(LocationSlot slot)
        {
            ParentSlot = slot;
        }

        public void SetSprite(Sprite sprite)
        {
            icon.sprite = sprite;
        }

        /// <summary>
        /// Grey when a zombie herd is present or the location is locked; white only when there is
        /// no herd and unlocked is true. For example, Refresh(false) is grey because unlocked
        /// defaults to false, and Refresh(false, true) is white.
        /// </summary>
        public void Refresh(bool hasZombieHerd, bool unlocked = false)
        {
            Color color = (hasZombieHerd || !unlocked)? Color.gray: Color.white;
            icon.color = color;
            //影响电脑版的显示
            locationNameText.color = color;
        }

        public void SetDiscovered(bool discovered)
        {
            // The marker image is visible only while the location is not discovered.
            img_discovered.enabled = !discovered;
        }

        public void SetLocationId(string locationId)
        {
            _locationId = locationId;
        }

        public void SetResourceInfo(ResourceStatisticsInfo[] info)
        {
            _resourceInfoCache = info;
        }
    }
}
