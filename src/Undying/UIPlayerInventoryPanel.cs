/*
 * Exposes the panel's grid layout group as a public field for other code.
 */
using Undying.Inventory;
using Undying.Item;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class UIPlayerInventoryPanel : MonoBehaviour
    {
        public GridLayoutGroup _layOutGroup;
    }
}
