using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The model of a growing crop; its platform keeps GrowProgress (0 to 1) up to date.
    /// </summary>
    public class Plant : MonoBehaviour
    {
        public float GrowProgress { get; set; }
    }
}
