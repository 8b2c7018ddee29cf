using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 重生点提供者
    /// </summary>
    public abstract class SpawnPointProvider : MonoBehaviour
    {
        /// <summary>
        /// 获取到默认的重生点
        /// </summary>
        /// <returns></returns>
        public abstract SpawnPoint GetDefaultSpawnPoint();
    }
}
