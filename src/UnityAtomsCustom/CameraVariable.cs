using UnityAtoms;
using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// Event asset carrying a camera: the changed event of a camera variable.
    /// </summary>
    public class CameraEvent : AtomEvent<Camera>
    {
    }

    /// <summary>
    /// Variable asset holding a camera (the main camera), raising its changed event on change.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Variables/Camera Variable")]
    public class CameraVariable : AtomVariable<Camera, CameraEvent>
    {
    }
}
