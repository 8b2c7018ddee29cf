/*
 * Holds one static GizmosEnable flag, false by default.
 */
using UnityEngine;

namespace Undying
{
    public class SearchTargetGizmos : MonoBehaviour
    {
      public static bool GizmosEnable = false;
    }
}
