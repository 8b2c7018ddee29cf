/*
 * Zombie enemy type that adds nothing to ZombieEnemyController's behaviour.
 */
using System.Numerics;
using UnityEngine;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Vector3 = UnityEngine.Vector3;

namespace Undying
{
    public class StrongZombieController : ZombieEnemyController
    {

    }
}
