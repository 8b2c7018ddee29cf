/*
 * Declares an empty MonoBehaviour with no members.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class WeaponBehaviourBase : MonoBehaviour
    {
    }
}
