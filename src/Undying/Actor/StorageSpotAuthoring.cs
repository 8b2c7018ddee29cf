using UnityEngine;

namespace Undying.Actor
{
    public class StorageSpotAuthoring : MonoBehaviour
    {
    }
}
