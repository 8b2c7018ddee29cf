/*
 * Holds a MiniMapLabelMarker reference, set in the inspector or through SetMarker and read back
 * through Marker.
 */
using UnityEngine;

namespace Undying
{
    public class MarkerUI : MonoBehaviour
    {
        [SerializeField] private MiniMapLabelMarker _marker;

        public MiniMapLabelMarker Marker => _marker;

        public void SetMarker(MiniMapLabelMarker marker)
        {
            _marker = marker;
        }
    }
}
