using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// The game's event asset carrying a GameObject (UI slots clicked, dragged, dropped, ...).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Events/GameObject Event")]
    public class GameObjectEvent : UnityAtoms.BaseAtoms.GameObjectEvent
    {
    }
}
