using UnityEngine;

namespace Undying
{
    public class GameObjectPooler : MonoBehaviour
    {
    }
}
