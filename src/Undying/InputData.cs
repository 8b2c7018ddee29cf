using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Shared asset holding the current frame's input state, so readers don't poll the device
    /// themselves.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/InputData")]
    public class InputData : ScriptableObject
    {
        [Range(-1f,1f)]public float MoveHorizontal;     //Takes axis Raw into this float
        [Range(-1f, 1f)] public float MoveVetical;         //Takes axis Raw into this float
        public bool AimPressing;
        /// <summary>
        /// Holds 0, 1 or 2; other values match no device listed here.
        /// </summary>
        public int AimInputDeviceType;   //Mouse(0),KeyBoard(1),GamePad(2)
        public bool FireButtonDown;
        public bool Interact;
    }
}
