/*
 * Empty MonoBehaviour component that declares no fields or behavior of its own.
 */
using Undying;
using UnityEngine;

namespace Undying
{
    public class AdditionalEffectConfig : MonoBehaviour
    {
    }
}
