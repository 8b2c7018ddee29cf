/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

public class UtilsClass : MonoBehaviour
{
}
