/*
 * Exposes a public SetZombieTemplate method with an empty body.
 */
using UnityEngine;

public class NPCDieBecomeZombie : MonoBehaviour
{
    public void SetZombieTemplate ()
    {
    }
}
