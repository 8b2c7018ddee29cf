/*
 * Global singleton holding two debug switches, for interactions and bullet lines.
 */
using UnityEngine;

namespace Undying
{
    public class Config : SF.SGlobalSingleton<Config>
    {
        public bool InteractionDebug = false;
        public bool BulletLineDebug = false;
    }
}
