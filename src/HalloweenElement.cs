/*
 * Keeps a static registry of live instances, added in Awake and removed in OnDestroy, so other
 * code can show or hide them all together.
 */
using System.Collections.Generic;
using UnityEngine;

public class HalloweenElement : MonoBehaviour
{
    public static List<HalloweenElement> Elements = new List<HalloweenElement>();

    private void Awake()
    {
        Elements.Add(this);
    }

    private void OnDestroy()
    {
       
        Elements.Remove(this);
    }

    public void TurnOff()
    {
        gameObject.SetActive(false);
    }

    public void TurnOn()
    {
        gameObject.SetActive(true);
    }

}
