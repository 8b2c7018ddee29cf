/*
 * Unity Atoms event asset type whose payload is an ItemInfo, creatable from the asset menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityAtoms;
using Undying.Item;

namespace UnityAtomsCustom
{
    [CreateAssetMenu(menuName = "Undying/UI/Events/IdentityItem Event")]
    public class ItemEvent : GameEvent<ItemInfo> { }
}
