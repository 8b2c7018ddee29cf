using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// The game's GameObject variable asset (the object being dragged, the main camera, ...).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Variables/GameObject Variable")]
    public class GameObjectVariable : UnityAtoms.BaseAtoms.GameObjectVariable
    {
    }
}
