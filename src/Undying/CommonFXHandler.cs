/*
 * Gets the effect for an id from GameSpawn, moves it to the given position and plays it.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/FX/CommonFXHandler")]
    public class CommonFXHandler : FXHandlerBase
    {
        public override void Spawn(string id, Vector3 pos)
        {
            var fxIns = GameSpawn.Instance.GetFX(id);
            fxIns.transform.position = pos;
            fxIns.Play();
        }
    }
}
