using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// The game's bool variable asset (game states such as pause or movie mode).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Variables/Bool Variable")]
    public class BoolVariable : UnityAtoms.BaseAtoms.BoolVariable
    {
    }
}
