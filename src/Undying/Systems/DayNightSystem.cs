/*
 * Maps the in-game time of day to a night factor through nightCurve. The curve is sampled with the
 * hour of the day. IsNight, exposed through WorldService, is true when the sampled value is above
 * 0.5. Each fixed step eases a blend value toward the curve's current value, and ArtService reads
 * that smoothed blend as the day-night progress. A debug toggle replaces the curve sample with a
 * fixed progress value.
 */
using  UnityEngine;
using Undying.GameSystem;
using Undying.Service;
using Debug = UnityEngine.Debug;

namespace  Undying.Systems
{
    [CreateAssetMenu(menuName = "Undying/Systems/Day Night System")]
    public class DayNightSystem : GameSystemBase
    {
        [SerializeField] AnimationCurve nightCurve;
        [SerializeField] bool debug;
        lightingScript _lightingScript;
        [Range(0,1)] private float _debugProgress = 0f;
        float _debugDaySeconds = 0f;
        float _blend = 0f;
        public bool IsNight => GetIsNight();

        #region GameSystemBase
        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }

        private void RegisterServiceImpl()
        {
            WorldService.GetIsNightImpl = GetIsNight;
            ArtService.GetDayNightProgressImpl = GetDayNightProgress;
        }

        bool GetIsNight()
        {
            // Minutes are turned into a fractional hour, for example 1110 minutes gives 18.5,
            // matching the hour axis of the curve.
            float hour = TimeService.GetDayTotalMinutes() / 60F;
            return nightCurve.Evaluate(hour) > 0.5F;
        }

        protected override void OnUnload()
        {
            _lightingScript = null;
        }

        protected override void OnStartRunning()
        {
        }
        #endregion

        protected override void OnFixedUpdate()
        {
            float target = 0F;
            
            target = GetProgress();

            // 平滑颜色
            if (!Mathf.Approximately(target, _blend))
            {
                // Inside fixed update Unity's Time.deltaTime holds the fixed step. With a 0.02
                // step each call closes 2% of the remaining gap, which gives an easing-out
                // approach.
                float frameTime = Time.deltaTime;
                float newBlend = Mathf.Lerp(_blend, target, frameTime);
                _blend = newBlend;
            }
            else
            {
                // Once the two values are approximately equal, the blend snaps to the target so
                // the Lerp does not keep approaching forever.
                _blend = target;
            }
           
        }
        
        private float GetCurrentTimeInSeconds()
        {
            return TimeService.GetDayTotalSeconds();
        }

        // 尽量不要修改这里
        float GetProgress()
        {
            if (debug)
            {
                return _debugProgress;
            }
            else
            {
                // Seconds are divided by 3600 to get the same hour scale that GetIsNight uses.
                float hour = GetCurrentTimeInSeconds() / 3600F;
                return nightCurve.Evaluate(hour);
            }
        }

        float GetDayNightProgress()
        {
            return _blend;
        }

        void RegisterLightScriptGameObject(GameObject lightObject)
        {
            _lightingScript = lightObject.GetComponent<lightingScript>();
        }

        GameObject GetLightingScriptObjGameObject()
        {
            return _lightingScript.gameObject;
        }

    }

}
