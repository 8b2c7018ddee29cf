using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// The game's string constant asset (tags, trigger and event names).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Constants/String Constant")]
    public class StringConstant : UnityAtoms.BaseAtoms.StringConstant
    {
    }
}
