/*
 * Turns a light's object on or off each physics step to follow whether the home power source can
 * provide power.
 */
using Undying.Actor;
using UnityEngine;
using UnityAtoms.BaseAtoms;

public class LightBehaviour : MonoBehaviour
{
    [SerializeField]
    private HomePowerSource powerSource;
    [SerializeField]
    private Light lightRef;

    public Light LightReference => lightRef;

    void Start()
    {
    }

    void FixedUpdate()
    {
        if (powerSource.CanProvidePower)
        {
            // Checks activeSelf first, so SetActive is called only when the state changes.
            if (!lightRef.gameObject.activeSelf)
            {
                lightRef.gameObject.SetActive(true);
            }
        }
        else
        {
            if (lightRef.gameObject.activeSelf)
            {
                lightRef.gameObject.SetActive(false);
            }
        }
    }
}
