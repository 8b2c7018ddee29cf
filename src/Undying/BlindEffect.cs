/*
 * Holds the remaining blindness time, set once by the constructor.
 */
namespace Undying {
    public class BlindEffect {
        public float remainTime;

        public BlindEffect(float time) {
            remainTime = time;
        }
    }
}
