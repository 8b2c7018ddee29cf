/*
 * Empty MonoBehaviour declaring no fields or methods of its own.
 */
using UnityEngine;
namespace Undying
{
    public class NoRainPostProcessing : MonoBehaviour
    {
    }
}
