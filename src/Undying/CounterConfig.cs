/*
 * Asset pairing a counter key with the highest value that counter may hold.
 */
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Counter/Counter Config")]
    public class CounterConfig : ScriptableObject
    {
        [SerializeField]
        private string counterKey;
        [SerializeField]
        private int max;
        public string Key => counterKey;
        public int Max => max;
    }
}
