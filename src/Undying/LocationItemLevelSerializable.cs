/*
 * Saves and restores a location item's id, active flag and world position as JSON through
 * JsonUtility. OnLoad applies the saved values, and Loaded then shows or hides the GameObject from
 * the flag. Picking an item only clears the flag; the object is hidden when Loaded runs. A null or
 * empty save string marks the item inactive, so it ends up hidden.
 */
using UnityEngine;

namespace Undying {
    public class LocationItemLevelSerializable : MonoBehaviour
    {
        public string _locationId;

        [SerializeField]
        private bool _active = true;

        public bool Active
        {
            get => _active;
            set => _active = value;
        }

        public void LocationItemPicked()
        {
            _active = false;
        }

        public string GetId()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the method returns an empty id instead of reading a destroyed object's name.
            if (this == null)
                return string.Empty;
            return name;
        }

        public bool CanSerializable()
        {
            return true;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public string OnSave()
        {
            var save = new LocationItemLevelSave
            {
                _locationId = _locationId,
                _active = _active,
                _position = transform.position
            };
            return JsonUtility.ToJson(save);
        }

        public void OnLoad(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                _active = false;
                return;
            }
            var save = JsonUtility.FromJson(arg, typeof(LocationItemLevelSave)) as LocationItemLevelSave;
            _locationId = save._locationId;
            _active = save._active;
            transform.position = save._position;
        }

        public void Loaded()
        {
            gameObject.SetActive(_active);
        }

        public Transform GetTransform()
        {
            return transform;
        }

        private string GetActorType()
        {
            return nameof(LocationItemLevelSerializable);
        }
        
        /// <summary>
        /// JsonUtility keys the JSON by these field names, so renaming a field stops older saves
        /// from restoring it.
        /// </summary>
        public class LocationItemLevelSave
        {
            public string _locationId;
            public bool _active;
            public Vector3 _position;
        }
    }
}
