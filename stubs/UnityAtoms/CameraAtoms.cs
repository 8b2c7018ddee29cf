// Stand-in for Unity Atoms' camera atoms (namespace UnityAtoms, as the game names them): a camera variable and its event.
using UnityEngine;

namespace UnityAtoms
{
    public class CameraEvent : AtomEvent<Camera> { }
    public class CameraVariable : AtomVariable<Camera, CameraEvent> { }
}
