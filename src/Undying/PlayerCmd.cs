/*
 * Named integer command codes and state name strings for players.
 */
namespace Undying
{
    public class PlayerCmd
    {
        public const int Idle = 0;
        public const int Walk = 1;
        public const int Run = 2;
        public const int Praise = 23;
        public const int Madness = 25;
        public const int Weak = 26;
        public const int Sickness = 27;
        public const int Normal = 28;
        public const int Sneak = 31;
        /// <summary>
        /// These state names match the Madness, Weak, Sickness and Normal codes by text.
        /// </summary>
        public const string state_mad = "Madness";
        public const string state_weak = "Weak";
        public const string state_sickness = "Sickness";
        public const string state_normal = "Normal";
    }
}
