using UnityAtoms;
using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// Atoms event asset that carries nothing (a button press, a command, ...).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Events/Void Event")]
    public class VoidEvent : AtomEvent<Void>
    {
        public void Raise()
        {
            Raise(new Void());
        }
    }
}
