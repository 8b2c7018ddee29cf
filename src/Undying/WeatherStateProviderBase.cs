/*
 * Base component whose subclasses decide which weather state a level reports.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;

namespace Undying
{
    /// <summary>
    /// 天气状态提供者
    /// </summary>
    public abstract class WeatherStateProviderBase : MonoBehaviour
    {
        public abstract WeatherStateType GetWeatherState();
    }
}
