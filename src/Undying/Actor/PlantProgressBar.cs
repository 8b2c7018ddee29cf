using UnityEngine;

namespace Undying.Actor
{
    public class PlantProgressBar : MonoBehaviour
    {
    }
}
