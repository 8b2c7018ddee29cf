using UnityEngine;

namespace Undying
{
    // 标记NPC血量锁定
    public class LockNpcHp : MonoBehaviour
    {
    }
}
