using System.Linq;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The robot toy's settings in a scene: the points it may wander to, how fast it collects, and
    /// the text the inventory adds to its description here.
    /// </summary>
    public class RobotToy_SceneInfo : MonoBehaviour
    {
        [SerializeField] private Transform[] movementPoints = new Transform[0];
        [SerializeField] private float movementRadius = 20f;
        [SerializeField] private string inventoryDescriptionTerm;

        public float collectionFactorPerHour = 18f;

        /// <summary>
        /// The movement points within reach of a position.
        /// </summary>
        public Transform[] GetAvailablePoints(Vector3 position)
        {
            return movementPoints.Where(p => p != null && Vector3.Distance(p.position, position) <= movementRadius).ToArray();
        }

        public string GetInventoryDescription()
        {
            return string.IsNullOrEmpty(inventoryDescriptionTerm) ? string.Empty : LanguageService.GetTranslation(inventoryDescriptionTerm);
        }
    }
}
