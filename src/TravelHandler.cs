/*
 * Start and Update have empty bodies, so this component has no effect.
 */
using UnityEngine;

public class TravelHandler : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
