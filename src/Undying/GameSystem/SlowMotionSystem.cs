/*
 * When the system loads, it gives SlowMotionService a getter for the inspector-set time scale, so
 * the field is read again on every call.
 */
using UnityEngine;

namespace Undying.GameSystem
{
    [CreateAssetMenu(menuName = "Undying/Systems/SlowMotionSystem")]
    public class SlowMotionSystem : GameSystemBase
    {
        [SerializeField] float slowMotionTimeScale = 1f;
        protected override void OnLoad()
        {
            SlowMotionService.GetSlowMotionTimeScaleImpl = GetSlowMotionTimeScale;
        }
        

        float GetSlowMotionTimeScale()
        {
            return slowMotionTimeScale;
        }
    }
}
