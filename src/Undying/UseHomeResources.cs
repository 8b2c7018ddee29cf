/*
 * Supplies the fixed pair of home level IDs, the same ones UpgradeContext searches at home.
 */
using Undying;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    public class UseHomeResources : MonoBehaviour
    {
        private readonly string[] _homeLevels = new[] { "AnLing_House_L1", "AnLing_House_L2" };

        public string[] GetStoragesLevel()
        {
            return _homeLevels;
        }
    }
}
