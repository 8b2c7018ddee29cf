using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What a hit did to a character: its direction, whether it came from behind, and its hurt
    /// level.
    /// </summary>
    public class DamageInfo
    {
        public Vector3 HitDir;
        public bool Behind;
        public int HurtLevel;

        public void SetDamageInfo(Vector3 hitDir, bool behind, int hurtLevel)
        {
            HitDir = hitDir;
            Behind = behind;
            HurtLevel = hurtLevel;
        }
    }
}
